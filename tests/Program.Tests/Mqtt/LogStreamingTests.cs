/*
 * Checks the WebSocket log stream in two ways. The first uses a running service linked to an
 * in-test cloud broker, and also compares entries with the log file. The second uses a
 * WebSocketLogBroadcaster alone, to see how many past entries a new viewer is sent.
 * ReceiveUntilAsync reads JSON entries and skips to the first whose message has a given prefix.
 */
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using CloudBroker;
using Xunit;

namespace Program.Tests.Mqtt;

public class LogStreamingTests
{
    // A viewer on the WebSocket log port gets the entries logged before it joined, then new
    // ones as they happen, each as JSON; the same entries, with the payload of a cloud message as
    // PayloadFormatter shows it (cut at 500 characters), go to the file under FileLogging:LogPath.
    [Fact]
    public async Task Log_entries_are_replayed_streamed_and_written_to_the_file()
    {
        await using var cloud = await CloudBrokerStandIn.StartAsync(new CloudBrokerOptions { ClientId = "logging-device" });
        var logPort = BrokerProcess.FreePort();
        using var service = new BrokerProcess(null, false, cloud.ServiceSettings("SelfSigned")
            .Select(s => $"--{s.Key}={s.Value}")
            .Concat(["--WebSocketLogging:Enabled=true", $"--WebSocketLogging:Port={logPort}"]).ToArray());
        await service.WaitForAsync("=== MQTTBrokerService RUNNING ===");

        using var viewer = new ClientWebSocket();
        await viewer.ConnectAsync(new Uri($"ws://127.0.0.1:{logPort}/"), CancellationToken.None);
        // Logger initialized is logged before the viewer connects, so it can only arrive through
        // the replay of past entries.
        var replayed = await ReceiveUntilAsync(viewer, "Logger initialized");
        await cloud.PublishAsync("remote/device/logging-device/down/long-payload", new string('a', 600));
        var streamed = await ReceiveUntilAsync(viewer, "         Payload: ");

        // The 600-character payload is cut to its first 500 characters and followed by a note of
        // its full length.
        var payload = "         Payload: " + new string('a', 500) + "... (600 bytes total)";
        Assert.Equal(payload, streamed.GetProperty("message").GetString());
        Assert.Equal("INFO", streamed.GetProperty("level").GetString());
        // The live entry must carry a higher sequence number than the replayed one.
        Assert.True(streamed.GetProperty("sequence").GetInt64() > replayed.GetProperty("sequence").GetInt64());
        Assert.True(DateTime.TryParse(streamed.GetProperty("timestamp").GetString(), out _));
        // Exactly one edgebroker_*.log file is expected in the log folder.
        var file = Assert.Single(Directory.GetFiles(service.LogFolder, "edgebroker_*.log"));
        var lines = File.ReadAllLines(file);
        Assert.Contains(lines, l => l.EndsWith("] [INFO] Logger initialized"));
        Assert.Contains(lines, l => l.EndsWith("] [INFO] " + payload));
    }

    // A viewer that joins late gets only the last WebSocketLogging:MaxRecentLogs entries, oldest first.
    [Fact]
    public async Task Late_viewer_gets_only_the_most_recent_entries()
    {
        var port = BrokerProcess.FreePort();
        using var broadcaster = new WebSocketLogBroadcaster(port, 10, _ => { });
        broadcaster.Start();
        // Fifteen entries are sent with no viewer connected and 10 as the limit of kept entries,
        // so entries 1 to 5 should be dropped.
        for (var i = 1; i <= 15; i++)
        {
            broadcaster.Broadcast("entry " + i);
        }

        using var viewer = new ClientWebSocket();
        await viewer.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);
        var replayed = new List<string>();
        for (var i = 0; i < 10; i++)
        {
            replayed.Add((await ReceiveUntilAsync(viewer, "entry ")).GetProperty("message").GetString()!);
        }

        // Range(6, 10) yields entries 6 through 15, in order.
        Assert.Equal(Enumerable.Range(6, 10).Select(i => "entry " + i), replayed);
    }

    private static async Task<JsonElement> ReceiveUntilAsync(ClientWebSocket viewer, string message)
    {
        // One 10 s timeout covers the whole loop, not each receive. Each receive is parsed as one
        // JSON entry of at most 16384 bytes. Entries without the prefix are discarded and cannot
        // be read by a later call.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var buffer = new byte[16384];
        while (true)
        {
            var result = await viewer.ReceiveAsync(buffer, timeout.Token);
            var entry = JsonDocument.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count)).RootElement;
            if (entry.GetProperty("message").GetString()!.StartsWith(message, StringComparison.Ordinal))
            {
                return entry;
            }
        }
    }
}
