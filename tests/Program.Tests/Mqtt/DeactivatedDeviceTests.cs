/*
 * Runs the service as a deactivated device in two xUnit tests. In the first, Companion.ini marks
 * the device deactivated before the service starts. In the second, the file is switched while the
 * service is connected to an in-test cloud broker. Each test drives a BrokerProcess and waits for
 * its log lines with WaitForAsync. Token traffic is judged by a TCP listener on the token URL that
 * never accepts, or by the cloud broker's TokensIssued count.
 */
using System.Net;
using System.Net.Sockets;
using CloudBroker;
using MQTTnet;
using MQTTnet.Protocol;
using Xunit;

namespace Program.Tests.Mqtt;

public class DeactivatedDeviceTests
{
    // A provisioned device in Idp mode whose Companion.ini says Deactivated=true asks the
    // token endpoint for nothing and still serves local clients.
    [Fact]
    public async Task Deactivated_device_requests_no_token_and_keeps_its_local_broker()
    {
        // Port 0 lets the system pick a free port. Because the listener never accepts, any
        // connection the service opens to the token URL stays queued, and Pending() at the end
        // reports it.
        var tokenEndpoint = new TcpListener(IPAddress.Loopback, 0);
        tokenEndpoint.Start();
        using var certificate = new DeviceCertificate("deactivated-device");
        certificate.Store();
        // The setup callback writes Companion.ini with Deactivated=true into the service's data
        // folder, and TokenUrl points at the listener's port.
        using var service = new BrokerProcess(
            s => File.WriteAllText(Path.Combine(s.DataFolder, "Companion.ini"), "[System]\nName=deactivated-device\nDeactivated=true\n"),
            false,
            $"--Dev:CertThumbprint={certificate.Thumbprint}", "--Auth:StoreLocation=CurrentUser",
            $"--Dev:TokenUrl=https://127.0.0.1:{((IPEndPoint)tokenEndpoint.LocalEndpoint).Port}/connect/mtls/token");
        try
        {
            await service.WaitForAsync("Device is deactivated (ROBOT-6758 quiet mode)");

            using var client = new MqttClientFactory().CreateMqttClient();
            await service.WaitForAsync("Now listening on");
            await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", service.Port).WithClientId("local-client").Build());
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline on
            // the MQTT client's thread when the handler sets the result.
            var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.ApplicationMessageReceivedAsync += e =>
            {
                received.TrySetResult(e.ApplicationMessage.ConvertPayloadToString());
                return Task.CompletedTask;
            };
            await client.SubscribeAsync("deactivated/local", MqttQualityOfServiceLevel.AtLeastOnce);
            await client.PublishStringAsync("deactivated/local", "still here", MqttQualityOfServiceLevel.AtLeastOnce);

            Assert.Equal("still here", await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(tokenEndpoint.Pending(), "the token endpoint was called");
            // No token-startup log line means the JWT token path never began.
            Assert.Equal(0, service.Count("[JWT-STARTUP] Token URL"));
        }
        finally
        {
            tokenEndpoint.Stop();
        }
    }

    // A device deactivated while online drops its cloud link at the next check and asks for no
    // token while it stays deactivated; reactivated, it fetches a token and reconnects.
    [Fact]
    public async Task Deactivation_while_online_holds_the_cloud_link_down_until_reactivated()
    {
        await using var cloud = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions { ClientId = "online-device" });
        cloud.InstallClientCertificate();
        using var service = new BrokerProcess(null, false, cloud.ServiceSettings("Idp")
            .Select(s => $"--{s.Key}={s.Value}").Append("--Connection:MonitorIntervalSeconds=1").ToArray());
        await service.WaitForAsync("=== MQTTBrokerService RUNNING ===");
        var companion = Path.Combine(service.DataFolder, "Companion.ini");

        File.WriteAllText(companion, "[System]\nDeactivated=true\n");
        await service.WaitForAsync("Device deactivated (ROBOT-6758 quiet mode)");
        await service.WaitForAsync("[CLOUD] Disconnected");
        // Tokens are counted only after the disconnect. The 1.5 s wait spans more than one 1 s
        // monitor check, so a token fetched on any check would raise the count.
        var tokens = cloud.TokensIssued;
        await Task.Delay(1500);
        Assert.Equal(tokens, cloud.TokensIssued);

        File.WriteAllText(companion, "[System]\nDeactivated=false\n");
        await service.WaitForAsync("[DIAGNOSTIC] Reconnected");
        // After the reconnect the count must have grown, showing that a new token was fetched once
        // the device was active again.
        Assert.True(cloud.TokensIssued > tokens);
    }
}
