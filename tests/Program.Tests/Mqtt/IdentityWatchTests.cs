using System.Globalization;
using Xunit;

namespace Program.Tests.Mqtt;

public class IdentityWatchTests
{
    // Two services wait unprovisioned for the certificate Dev:CertThumbprint names; once it
    // is stored, each sees its identity change within the watch's 15 s. The one with no restart
    // history records a restart, finds it cannot restart itself off Windows and keeps running;
    // the one with five restarts in the last hour is refused and records nothing.
    [Fact]
    public async Task Identity_change_restarts_as_the_history_allows()
    {
        using var certificate = new DeviceCertificate("watched-device");
        string[] settings = [$"--Dev:CertThumbprint={certificate.Thumbprint}", "--Auth:StoreLocation=CurrentUser"];
        var stamps = Enumerable.Range(1, 5).Select(i => DateTimeOffset.UtcNow.AddMinutes(-i).ToString("o", CultureInfo.InvariantCulture)).ToArray();
        using var allowed = new BrokerProcess(null, false, settings);
        using var refused = new BrokerProcess(
            s => { Directory.CreateDirectory(s.LogFolder); File.WriteAllLines(Path.Combine(s.LogFolder, "restart-history.txt"), stamps); },
            false, settings);
        await allowed.WaitForAsync("Device is not provisioned");
        await refused.WaitForAsync("Device is not provisioned");

        certificate.Store();
        await Task.WhenAll(
            allowed.WaitForAsync("Device identity changed: device identity Production/unprovisioned -> Production/watched-device", 25),
            refused.WaitForAsync("Device identity changed", 25));
        await allowed.WaitForAsync("but this is not running as a Windows service, so it cannot restart itself");
        await refused.WaitForAsync("Restart refused: too many restarts in the last hour");

        Assert.Single(File.ReadAllLines(Path.Combine(allowed.LogFolder, "restart-history.txt")));
        Assert.Equal(stamps, File.ReadAllLines(Path.Combine(refused.LogFolder, "restart-history.txt")));
        Assert.Equal(0, refused.Count("Configuration change detected"));
        Assert.False(allowed.HasExited || refused.HasExited);
    }

    // A device certificate whose CN is a JSON object, which the subject shows quoted with its
    // quotes doubled, gives the whole object as the client id.
    [Fact]
    public async Task Json_common_name_is_the_client_id_whole()
    {
        const string json = "{\"device_id\":\"json-device\",\"reg_status\":\"registered\"}";
        using var certificate = new DeviceCertificate("\"" + json.Replace("\"", "\"\"") + "\"");
        certificate.Store();
        using var service = new BrokerProcess(null, false, $"--Dev:CertThumbprint={certificate.Thumbprint}", "--Auth:StoreLocation=CurrentUser");

        await service.WaitForAsync("Extracted Client ID from certificate CN: " + json);
    }

    // On a host ten hours east of UTC, a certificate that expired two hours ago is reported as
    // expired, with its end time in UTC.
    [Fact]
    public async Task Certificate_expiry_is_judged_in_UTC_whatever_the_host_time_zone()
    {
        var notAfter = DateTimeOffset.UtcNow.AddHours(-2);
        notAfter = notAfter.AddTicks(-(notAfter.Ticks % TimeSpan.TicksPerSecond));
        using var certificate = new DeviceCertificate("expired-device", notAfter);
        certificate.Store();
        using var service = new BrokerProcess(s => s.EnvironmentVariables["TZ"] = "Australia/Brisbane", false,
            $"--Dev:CertThumbprint={certificate.Thumbprint}", "--Auth:StoreLocation=CurrentUser");

        await service.WaitForAsync($"but it expired on {notAfter.UtcDateTime:u}.");
    }
}
