/*
 * Pushes the plug-in into four failures and checks that each leaves a log or clear line in the
 * host while the call still returns, with false where it reports a result.
 */
using WelchAllynSdk;
using Xunit;

namespace Program.Tests.VitalSigns;

/// <summary>
/// The error paths the jobs rest on: each failure is logged and the plug-in carries on.
/// </summary>
[Collection("VitalSigns")]
public class FaultTests
{
    [Fact]
    public void Initialize_without_the_SDK_installed_logs_and_returns_false()
    {
        var host = new Host(withSdk: false);

        Assert.False(host.Plugin.Initialize());
        // Assert.Single requires that the failed connection records exactly one line, the log
        // message.
        Assert.StartsWith("log Exception while connecting to SDK: ", Assert.Single(host.Take()));
    }

    [Fact]
    public void Uninitialize_before_Initialize_logs_and_returns_false()
    {
        var host = new Host(withSdk: false);

        Assert.False(host.Plugin.Uninitialize());
        Assert.StartsWith("log Exception while disconnecting from SDK: ", Assert.Single(host.Take()));
    }

    [Fact]
    public void A_failed_firmware_request_is_logged_and_readings_still_arrive()
    {
        var host = new Host();
        host.Plugin.Initialize();
        var device = new Device("dev-1");
        // The device has a temperature but no firmware module, so the firmware request on arrival
        // fails.
        device.AddTemperature(37.5f);

        host.Sdk.Devices.Plug(device);
        var lines = host.Take();
        Assert.Contains("temperature 37.5", lines);
        Assert.Contains(lines, l => l.StartsWith("log Exception while getting firmware version: "));
    }

    [Fact]
    public void A_reading_whose_callback_is_unset_counts_as_no_data()
    {
        // With no NIBP callback registered, the queued NIBP reading is not delivered, and the poll
        // records clear.
        var host = new Host(nibpCallback: false);
        host.Plugin.Initialize();
        var device = new Device("dev-1");
        device.AddNIBP(120, 80, 70);

        host.Sdk.Devices.Plug(device);
        Assert.Contains("clear", host.Take());
    }
}
