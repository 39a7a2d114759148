using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using CloudBroker;
using MQTTBrokerService.GatewayOnboarding;
using MQTTnet;
using MQTTnet.Protocol;
using Xunit;

namespace Program.Tests.Mqtt;

// The service, started as its program, bridges its local broker to the cloud broker
// stand-in (stubs/CloudBroker), pointed at it by settings only.
public class CloudBridgeTests
{
    private const string StatusTopic = "remote/device/device-1/up/bridge/status";
    private const string RemoteStatusTopic = "broker/down/system/remoteStatus";

    // remote/up/x reaches the cloud as remote/device/{id}/up/x; local/ and broker/ stay local.
    [Fact]
    public async Task Uplink_rewrites_remote_topics_and_keeps_local_ones_local()
    {
        await using var cloud = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions());
        await using var service = await BridgedService.StartAsync(cloud, cloud.ServiceSettings("SelfSigned"));
        using var local = await service.ConnectLocalAsync();

        await local.PublishStringAsync("local/only", "stays", MqttQualityOfServiceLevel.AtLeastOnce);
        await local.PublishStringAsync("broker/internal", "stays", MqttQualityOfServiceLevel.AtLeastOnce);
        await local.PublishStringAsync("remote/up/telemetry", "{\"t\":21}", MqttQualityOfServiceLevel.AtLeastOnce);

        var up = await cloud.WaitForMessageAsync(m => m.Topic.EndsWith("/telemetry"));
        Assert.Equal(("device-1", "remote/device/device-1/up/telemetry", "{\"t\":21}"), (up.ClientId, up.Topic, up.Payload));
        Assert.DoesNotContain(cloud.Received, m => m.Payload == "stays");
    }

    // A cloud publish on a subscribed topic arrives locally rewritten and marked x-origin=cloud,
    // and is not sent back, even on a topic that a local publish would forward.
    [Fact]
    public async Task Downlink_is_rewritten_marked_and_not_echoed()
    {
        await using var cloud = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions());
        var settings = new Dictionary<string, string>(cloud.ServiceSettings("SelfSigned")) { ["Subscriptions:Topics:0:Topic"] = "td/device/+/data" };
        await using var service = await BridgedService.StartAsync(cloud, settings);
        using var local = await service.ConnectLocalAsync();
        var received = new ConcurrentQueue<MqttApplicationMessage>();
        local.ApplicationMessageReceivedAsync += e =>
        {
            received.Enqueue(e.ApplicationMessage);
            return Task.CompletedTask;
        };
        await local.SubscribeAsync("remote/down/#");
        await local.SubscribeAsync("td/device/#");

        await cloud.PublishAsync("remote/device/device-1/down/config", "c1");
        await cloud.PublishAsync("td/device/device-1/data", "d1");
        await Until(() => received.Count >= 2);

        Assert.Equal(new[] { ("remote/down/config", "c1"), ("td/device/device-1/data", "d1") },
            received.Select(m => (m.Topic, m.ConvertPayloadToString())).OrderBy(m => m.Item1));
        Assert.All(received, m => Assert.Contains(m.UserProperties, p => p.Name == "x-origin" && p.Value == "cloud"));
        // A later uplink shows the bridge has handled what came before it.
        await local.PublishStringAsync("remote/up/marker", "m", MqttQualityOfServiceLevel.AtLeastOnce);
        await cloud.WaitForMessageAsync(m => m.Topic.EndsWith("/up/marker"));
        Assert.DoesNotContain(cloud.Received, m => m.ClientId == "device-1" && m.Payload is "c1" or "d1");
    }

    // With the cloud away, QoS1 uplinks are buffered up to Connection:MaxBufferedMessages and
    // sent in order once it is back; QoS0 ones are dropped.
    [Fact]
    public async Task Qos1_uplinks_are_buffered_while_the_cloud_is_away_and_flushed_in_order()
    {
        await using var cloud = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions());
        var settings = new Dictionary<string, string>(cloud.ServiceSettings("SelfSigned")) { ["Connection:MaxBufferedMessages"] = "3" };
        await using var service = await BridgedService.StartAsync(cloud, settings);
        using var local = await service.ConnectLocalAsync();
        var offline = new TaskCompletionSource();
        local.ApplicationMessageReceivedAsync += e =>
        {
            if (e.ApplicationMessage.ConvertPayloadToString().Contains("\"online\":false")) offline.TrySetResult();
            return Task.CompletedTask;
        };
        await local.SubscribeAsync(RemoteStatusTopic);

        await cloud.StopBrokerAsync();
        await offline.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await local.PublishStringAsync("remote/up/seq", "q0", MqttQualityOfServiceLevel.AtMostOnce);
        for (var n = 1; n <= 4; n++)
        {
            await local.PublishStringAsync("remote/up/seq", $"n{n}", MqttQualityOfServiceLevel.AtLeastOnce);
        }
        await cloud.StartBrokerAsync();

        await Until(() => OnlineCount(cloud) == 2);
        Assert.Equal(new[] { "n1", "n2", "n3" }, cloud.Received.Where(m => m.Topic.EndsWith("/up/seq")).Select(m => m.Payload));
    }

    // The cloud holds the retained online status and, when the link breaks, the will
    // (retained, offline); local clients follow on broker/down/system/remoteStatus.
    [Fact]
    public async Task Bridge_status_is_retained_with_a_last_will_and_mirrored_locally()
    {
        await using var cloud = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions());
        await using var service = await BridgedService.StartAsync(cloud, cloud.ServiceSettings("SelfSigned"));
        using var local = await service.ConnectLocalAsync();
        var remoteStatus = new ConcurrentQueue<string>();
        local.ApplicationMessageReceivedAsync += e =>
        {
            remoteStatus.Enqueue(e.ApplicationMessage.ConvertPayloadToString());
            return Task.CompletedTask;
        };
        await local.SubscribeAsync(RemoteStatusTopic);
        Assert.Contains("\"online\":true", await cloud.RetainedAsync(StatusTopic));

        await cloud.DropClientAsync("device-1");
        var will = await cloud.WaitForMessageAsync(m => m.Topic == StatusTopic && m.Payload.Contains("\"online\":false"));
        Assert.True(will.Retain);
        await Until(() => remoteStatus.Count >= 3);
        Assert.Equal(new[] { true, false, true }, remoteStatus.Take(3).Select(s => s.Contains("\"online\":true")));
        Assert.Contains("\"type\":\"remoteStatus\"", remoteStatus.First());
        await Until(() => OnlineCount(cloud) == 2);
        await Until(async () => (await cloud.RetainedAsync(StatusTopic))?.Contains("\"online\":true") == true);
    }

    // The self-signed JWT (key from Dev:Jwt:PrivateKeyPath) logs in at start and at each reconnect.
    [Fact]
    public async Task Self_signed_jwt_logs_in_at_start_and_on_every_reconnect()
    {
        await using var cloud = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions());
        await using var service = await BridgedService.StartAsync(cloud, cloud.ServiceSettings("SelfSigned"));

        for (var online = 2; online <= 3; online++)
        {
            await cloud.DropClientAsync("device-1");
            await Until(() => OnlineCount(cloud) == online);
        }
        Assert.All(cloud.Logins, login => Assert.Equal("CUSTOM-JWT", login));
        Assert.DoesNotContain(service.Output, line => line.Contains("Error in connection monitor"));
    }

    // The token comes from the IdP over mTLS with the certificate from CurrentUser\My, and the
    // broker host from its aud (no Dev:NamespaceHost is set).
    [Fact]
    public async Task Idp_token_over_mtls_gives_the_login_and_the_broker_host()
    {
        await using var cloud = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions());
        cloud.InstallClientCertificate();
        await using var service = await BridgedService.StartAsync(cloud, cloud.ServiceSettings("Idp"));
        using var local = await service.ConnectLocalAsync();

        await local.PublishStringAsync("remote/up/idp", "i", MqttQualityOfServiceLevel.AtLeastOnce);
        await cloud.WaitForMessageAsync(m => m.Topic == "remote/device/device-1/up/idp");
        Assert.Equal(new[] { "CUSTOM-JWT" }, cloud.Logins);
        Assert.True(cloud.TokensIssued >= 1);
    }

    // A token endpoint that does not answer within Auth:TimeoutSeconds gives no token (null,
    // logged), as any other failed request does.
    [Fact]
    public async Task Token_endpoint_that_does_not_answer_in_time_gives_no_token()
    {
        await using var cloud = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions());
        cloud.InstallClientCertificate();
        using var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        var log = new ConcurrentQueue<string>();

        var token = await JwtAccessTokenClient.RequestAccessTokenAsync(new JwtAccessTokenRequest
        {
            Url = $"https://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/connect/mtls/token",
            ClientId = cloud.ClientId,
            Thumbprint = cloud.ClientCertificate.Thumbprint,
            StoreLocation = "CurrentUser",
            TimeoutSeconds = 1
        }, log.Enqueue);

        Assert.Null(token);
        Assert.Contains(log, line => line.Contains("did not answer within 1 s"));
    }

    // A token near its expiry is renewed by re-authentication on the same session; when the
    // broker refuses that, the service logs in again with a fresh token.
    [Fact]
    public async Task Expiring_token_is_renewed_by_reauthentication_or_else_by_reconnecting()
    {
        await using var cloud = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions { TokenLifetimeSeconds = 31 });
        cloud.InstallClientCertificate();
        var settings = new Dictionary<string, string>(cloud.ServiceSettings("Idp")) { ["Connection:TokenRefreshMarginSeconds"] = "30" };
        await using var service = await BridgedService.StartAsync(cloud, settings);

        await Until(() => cloud.Reauthentications >= 2);
        Assert.Single(cloud.Logins);

        cloud.RefuseReauthentication = true;
        await Until(() => cloud.Logins.Count == 2);
    }

    // With Dev:UseAccessToken=false the service logs in with the client certificate found in
    // the store that Auth:StoreLocation names.
    [Fact]
    public async Task X509_client_certificate_from_the_configured_store_logs_in()
    {
        await using var cloud = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions());
        cloud.InstallClientCertificate();
        await using var service = await BridgedService.StartAsync(cloud, cloud.ServiceSettings("X509"));
        using var local = await service.ConnectLocalAsync();

        await local.PublishStringAsync("remote/up/x509", "x", MqttQualityOfServiceLevel.AtLeastOnce);
        await cloud.WaitForMessageAsync(m => m.Topic == "remote/device/device-1/up/x509");
        Assert.Equal(new[] { "X509" }, cloud.Logins);
    }

    // How often the bridge announced itself online to the cloud.
    private static int OnlineCount(CloudBrokerStandIn cloud) =>
        cloud.Received.Count(m => m.ClientId == "device-1" && m.Topic == StatusTopic && m.Payload.Contains("\"online\":true"));

    private static Task Until(Func<bool> condition) => Until(() => Task.FromResult(condition()));

    private static async Task Until(Func<Task<bool>> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!await condition())
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("Condition not met in time.");
            await Task.Delay(50);
        }
    }

    // The service as its own process, with the stand-in's settings, free local ports, one-second
    // monitor and retry intervals, and its log in a temporary folder.
    private sealed class BridgedService : IAsyncDisposable
    {
        private readonly Process _process;
        private readonly ConcurrentQueue<string> _output = new();
        private readonly string _logDirectory = Path.Combine(Path.GetTempPath(), "bridge-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly int _localPort = BrokerProcess.FreePort();

        private BridgedService(IReadOnlyDictionary<string, string> settings)
        {
            // timeout ends the service by itself should the test host die before Dispose.
            var start = new ProcessStartInfo("timeout") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add("300");
            start.ArgumentList.Add("dotnet");
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(typeof(MQTTBrokerService.VersionInfo).Assembly.Location);
            var all = new Dictionary<string, string>(settings)
            {
                ["LocalBroker:Port"] = _localPort.ToString(),
                ["LocalBroker:WebSocketPort"] = BrokerProcess.FreePort().ToString(),
                ["Connection:MonitorIntervalSeconds"] = "1",
                ["Connection:RetryDelaySeconds"] = "1",
                ["FileLogging:LogPath"] = _logDirectory
            };
            foreach (var (key, value) in all) start.ArgumentList.Add($"--{key}={value}");
            // Config.ini and Companion.ini are looked for under ProgramData; there are none here.
            start.Environment["ProgramData"] = _logDirectory;
            _process = Process.Start(start)!;
            _process.OutputDataReceived += (_, e) => _output.Enqueue(e.Data ?? "");
            _process.ErrorDataReceived += (_, e) => _output.Enqueue(e.Data ?? "");
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public IReadOnlyCollection<string> Output => _output.ToArray();

        // Returns once the bridge has announced itself online to the cloud.
        public static async Task<BridgedService> StartAsync(CloudBrokerStandIn cloud, IReadOnlyDictionary<string, string> settings)
        {
            var service = new BridgedService(settings);
            try
            {
                await cloud.WaitForMessageAsync(m => m.Topic == StatusTopic && m.Payload.Contains("\"online\":true"), 30000);
                return service;
            }
            catch (TimeoutException)
            {
                await service.DisposeAsync();
                throw new Xunit.Sdk.XunitException("The bridge did not come online; service output:\n" + string.Join("\n", service.Output));
            }
        }

        public async Task<IMqttClient> ConnectLocalAsync()
        {
            var client = new MqttClientFactory().CreateMqttClient();
            await client.ConnectAsync(new MqttClientOptionsBuilder()
                .WithTcpServer("127.0.0.1", _localPort)
                .WithProtocolVersion(MQTTnet.Formatter.MqttProtocolVersion.V500)
                .WithClientId("local-" + Guid.NewGuid().ToString("N")[..8])
                .Build());
            return client;
        }

        public async ValueTask DisposeAsync()
        {
            _process.Kill(entireProcessTree: true);
            _process.WaitForExit(10000);
            _process.Dispose();
            if (Directory.Exists(_logDirectory)) Directory.Delete(_logDirectory, recursive: true);
        }
    }
}
