// ============================================================================
// Program.cs - Entry point for the MQTT Broker Windows Service
// ============================================================================
// This file sets up an ASP.NET Core application that hosts the MQTTnet
// broker service. The service runs as a Windows Service and provides MQTT
// messaging capabilities.
//
// Key Components:
// - Kestrel: Hosts the MQTTnet server on TCP (1883) and WebSocket (9001)
// - WindowsService: Enables running as a Windows Service for auto-start
// - MQTTnet.AspNetCore: Provides MQTT server hosting capabilities
// ============================================================================

using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet.AspNetCore;
using MQTTBrokerService;

/// <summary>
/// ASP.NET Core application entry point.
/// Configures and starts the MQTTnet server as a Windows Service.
/// </summary>
internal class Program
{
    /// <summary>
    /// Main entry point for the ASP.NET Core application.
    /// Configures listeners, MQTT server, and middleware.
    /// </summary>
    /// <param name="args">Command-line arguments passed to the entry point.</param>
    static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });

        // Important: enable Windows Service hosting
        builder.Host.UseWindowsService();

        // Configuration (appsettings.json)
        // LocalBroker:Port (TCP) default 1883, LocalBroker:WebSocketPort (WebSocket) default 9001
        int ParsePort(IConfiguration cfg, string key, int def) =>
            int.TryParse(cfg[key], out var p) ? Math.Clamp(p, 1, 65535) : def;
        var tcpPort = ParsePort(builder.Configuration, "LocalBroker:Port", 1883);
        var wsPort = ParsePort(builder.Configuration, "LocalBroker:WebSocketPort", 9001);

        // Configure Kestrel to listen on TCP 1883 and WebSocket 9001
        builder.WebHost.UseKestrel(kestrel =>
        {
            // TCP MQTT (no TLS for local dev)
            kestrel.Listen(System.Net.IPAddress.Loopback, tcpPort, listen =>
            {
                // Only this endpoint speaks raw MQTT over TCP. The other listener stays plain HTTP
                // so /mqtt can upgrade to WebSocket.
                listen.UseMqtt();
            });

            // WebSocket/WSS MQTT at /mqtt path via MQTTnet.AspNetCore
            // Intentionally not binding here; endpoint is provided by MQTTnet.AspNetCore map
            kestrel.Listen(System.Net.IPAddress.Loopback, wsPort);
        });

        // Register hosted MQTT server
        builder.Services.AddHostedMqttServer(opts =>
        {
            // MQTT server options will use Kestrel endpoints
        });

        // Enable MQTT WebSocket endpoint mapping
        builder.Services.AddMqttConnectionHandler();
        // Connection services are required by MapConnectionHandler, which carries the WebSocket
        // transport for /mqtt.
        builder.Services.AddConnections();

        // Register the broker service as a singleton hosted service
        builder.Services.AddSingleton<MQTTBrokerService.MQTTBrokerService>();
        // The same singleton is used as the hosted service, so GetRequiredService returns the
        // running instance rather than a second one.
        builder.Services.AddHostedService(sp => sp.GetRequiredService<MQTTBrokerService.MQTTBrokerService>());

        var app = builder.Build();

        // Map MQTT WebSocket endpoint at /mqtt
        app.MapConnectionHandler<MqttConnectionHandler>("/mqtt", httpConnOpts =>
            httpConnOpts.WebSockets.SubProtocolSelector = protocolList => protocolList.Contains("mqtt") ? "mqtt" : null);

        // Resolve MQTT broker service
        var mqttService = app.Services.GetRequiredService<MQTTBrokerService.MQTTBrokerService>();

        await app.RunAsync();
    }
}
