/*
 * Starts the built service as a separate process, wrapped in timeout, on TCP and WebSocket ports
 * chosen free. It then connects one MQTT client over each transport and sends a message each way.
 * ConnectAsync retries until the service listens, or fails with the service's captured output.
 * RoundTripAsync subscribes, publishes and awaits the delivered payload.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using MQTTnet;
using MQTTnet.Protocol;
using Xunit;

namespace Program.Tests.Mqtt;

public class LocalBrokerTests
{
    // The service, started as its program, carries messages between a TCP client on
    // LocalBroker:Port and a WebSocket client on /mqtt at LocalBroker:WebSocketPort.
    [Fact]
    public async Task Broker_carries_messages_between_tcp_and_websocket_clients()
    {
        var tcpPort = BrokerProcess.FreePort();
        var wsPort = BrokerProcess.FreePort();
        // A fresh temporary folder ending in a separator serves as both the log path and
        // ProgramData, and is deleted at the end.
        var logDir = Path.Combine(Path.GetTempPath(), "broker-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        // Output events arrive on other threads, so lines go into a concurrent queue for the
        // failure message in ConnectAsync.
        var output = new ConcurrentQueue<string>();

        // timeout ends the service by itself should the test host die before it is killed.
        var start = new ProcessStartInfo("timeout") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[]
                 {
                     "300", "dotnet", "exec", typeof(MQTTBrokerService.VersionInfo).Assembly.Location,
                     $"--LocalBroker:Port={tcpPort}", $"--LocalBroker:WebSocketPort={wsPort}", $"--FileLogging:LogPath={logDir}"
                 })
        {
            // ArgumentList passes each argument separately, so the assembly path needs no quoting.
            start.ArgumentList.Add(arg);
        }
        // Config.ini and Companion.ini are looked for under ProgramData; there are none here.
        start.Environment["ProgramData"] = logDir;

        using var service = Process.Start(start)!;
        // Handlers are attached before BeginOutputReadLine so no line is missed. The null Data
        // sent at end of stream is stored as an empty line.
        service.OutputDataReceived += (_, e) => output.Enqueue(e.Data ?? "");
        service.ErrorDataReceived += (_, e) => output.Enqueue(e.Data ?? "");
        service.BeginOutputReadLine();
        service.BeginErrorReadLine();
        try
        {
            var factory = new MqttClientFactory();
            using var tcp = factory.CreateMqttClient();
            using var ws = factory.CreateMqttClient();
            await ConnectAsync(service, output, tcp, new MqttClientOptionsBuilder()
                .WithTcpServer("127.0.0.1", tcpPort).WithClientId("tcp-client").Build());
            await ConnectAsync(service, output, ws, new MqttClientOptionsBuilder()
                .WithWebSocketServer(o => o.WithUri($"ws://127.0.0.1:{wsPort}/mqtt")).WithClientId("ws-client").Build());

            Assert.Equal("from tcp", await RoundTripAsync(tcp, ws, "roundtrip/tcp-to-ws", "from tcp"));
            Assert.Equal("from ws", await RoundTripAsync(ws, tcp, "roundtrip/ws-to-tcp", "from ws"));
        }
        finally
        {
            // Killing the whole tree ends both timeout and the dotnet process it started.
            service.Kill(entireProcessTree: true);
            service.WaitForExit(10000);
            if (Directory.Exists(logDir))
            {
                Directory.Delete(logDir, recursive: true);
            }
        }
    }

    // The service needs a moment to start listening, so the first connects may be refused.
    private static async Task ConnectAsync(Process service, ConcurrentQueue<string> output, IMqttClient client, MqttClientOptions options)
    {
        // Each attempt gets 5 s and the whole loop 30 s. The exception filter retries after 200 ms
        // only while the process is alive and the deadline has not passed. Otherwise the second
        // catch fails the test with everything the service printed.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            try
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                await client.ConnectAsync(options, timeout.Token);
                return;
            }
            catch (Exception) when (!service.HasExited && DateTime.UtcNow < deadline)
            {
                await Task.Delay(200);
            }
            catch (Exception ex)
            {
                throw new Xunit.Sdk.XunitException($"Could not connect ({ex.Message}); service output:\n{string.Join("\n", output)}");
            }
        }
    }

    private static async Task<string> RoundTripAsync(IMqttClient publisher, IMqttClient subscriber, string topic, string payload)
    {
        var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        subscriber.ApplicationMessageReceivedAsync += e =>
        {
            // Handlers stay attached across calls, so a client used here twice ends up with one
            // handler per topic. Matching the topic keeps each call's result from being set by the
            // other call's message, and TrySetResult ignores a repeat delivery.
            if (e.ApplicationMessage.Topic == topic)
            {
                received.TrySetResult(e.ApplicationMessage.ConvertPayloadToString());
            }
            return Task.CompletedTask;
        };
        // Subscribing is awaited before publishing so the broker holds the subscription when the
        // message arrives.
        await subscriber.SubscribeAsync(topic, MqttQualityOfServiceLevel.AtLeastOnce);
        await publisher.PublishStringAsync(topic, payload, MqttQualityOfServiceLevel.AtLeastOnce);
        return await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }
}
