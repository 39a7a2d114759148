using System.Globalization;
using MQTTBrokerService.Lifecycle;
using Xunit;

namespace Program.Tests.Mqtt;

public class RestartGovernorTests
{
    // With four restarts in the last hour, lines that have just expired (exactly an hour old),
    // lie in the future or are no time at all do not count: the restart is allowed, and
    // recording it leaves only the four and the new one.
    [Fact]
    public void Only_restarts_within_the_last_hour_count_and_stay()
    {
        var now = new DateTimeOffset(2026, 1, 5, 10, 30, 0, TimeSpan.Zero);
        string Stamp(int minutes) => now.AddMinutes(minutes).ToString("o", CultureInfo.InvariantCulture);
        var history = Path.Combine(Directory.CreateTempSubdirectory("restart-history-").FullName, "restart-history.txt");
        var recent = new[] { Stamp(-1), Stamp(-20), Stamp(-40), Stamp(-59) };
        File.WriteAllLines(history, recent.Concat([Stamp(-60), Stamp(5), "not a time"]));
        var governor = new RestartGovernor(history);

        Assert.True(governor.IsRestartAllowed(now));
        governor.RecordRestart(now);

        Assert.Equal(recent.Append(Stamp(0)), File.ReadAllLines(history));
        Assert.False(governor.IsRestartAllowed(now));
        Directory.Delete(Path.GetDirectoryName(history)!, recursive: true);
    }
}
