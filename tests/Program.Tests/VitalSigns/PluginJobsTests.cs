/*
 * Runs each plug-in job through a fresh Host. The test initializes, plugs in a simulated Device
 * with queued readings, modules or failures, then reads back the lines recorded by the native
 * callbacks. Plugging a device in triggers a poll whose output is already in place when Take runs.
 * Take empties the buffer, so each call sees only lines recorded since the previous one.
 */
using MelreFen;
using WelchAllynSdk;
using Xunit;

namespace Program.Tests.VitalSigns;

/// <summary>
/// One test a job, through WelchAllynControlClass as a COM host drives it.
/// </summary>
[Collection("VitalSigns")]
public class PluginJobsTests
{
    [Fact]
    public void Initialize_connects_and_follows_device_arrival_and_removal()
    {
        var host = new Host();
        Assert.True(host.Plugin.Initialize());
        Assert.True(host.Sdk.IsConnected());

        var device = new Device("dev-1");
        host.Sdk.Devices.Plug(device);
        host.Sdk.Devices.Unplug(device);

        var lines = host.Take();
        // The arrival log comes first and the removal log last; any lines in between are not
        // checked.
        Assert.Equal("log OnDeviceArrival: dev-1", lines[0]);
        Assert.Equal("log OnDeviceRemoval: dev-1", lines[^1]);
    }

    [Fact]
    public void Data_capture_polls_once_a_second_until_stopped()
    {
        var host = new Host();
        host.Plugin.Initialize();
        var device = new Device("dev-1");
        host.Sdk.Devices.Plug(device);
        // Discards the arrival output so that the assertions below see only what capture produces.
        host.Take();

        host.Plugin.StartDataCapture();
        device.AddNIBP(120, 80, 70);
        Assert.True(host.WaitFor("NIBP 120/80"));

        host.Plugin.StopDataCapture();
        device.AddNIBP(130, 85, 75);
        // 1300 ms is longer than the one-second poll period, so a poll would have reported the
        // reading if capture were still running.
        Thread.Sleep(1300);
        Assert.DoesNotContain(host.Take(), l => l.StartsWith("NIBP"));
    }

    [Fact]
    public void Readings_reach_their_callbacks_and_clear_follows_a_poll_without_data()
    {
        var host = new Host();
        host.Plugin.Initialize();
        var device = new Device("dev-1");
        device.AddNIBP(121, 79, 68);
        device.AddSpO2(68, 98);
        device.AddTemperature(36.8f);

        host.Sdk.Devices.Plug(device);
        var lines = host.Take();
        // The device is given no MAP, yet the callback receives 93, which matches (121 + 2 × 79) /
        // 3 = 279 / 3.
        Assert.Contains("NIBP 121/79 HR 68 MAP 93", lines);
        Assert.Contains("SpO2 98 HR 68", lines);
        Assert.Contains("temperature 36.8", lines);
        // The poll found data, so it records no clear.
        Assert.DoesNotContain("clear", lines);

        host.Sdk.Devices.Unplug(device);
        // The readings were used up by the first arrival, so the poll on the second arrival finds
        // none and records clear.
        host.Sdk.Devices.Plug(device);
        Assert.Contains("clear", host.Take());
    }

    [Fact]
    public void Firmware_version_and_error_details_go_to_the_log()
    {
        var host = new Host();
        host.Plugin.Initialize();
        var device = new Device("dev-1");
        device.AddModule(ModuleSpecies.DEVICE_FIRMWARE, "Main firmware", "2.4.1");
        device.AddFailure(WASDKObjectID.WA_NIBPDataID, DataStatus.DS_ABORTED, 1, "Aborted", "Stopped by the user.");
        device.AddFailure(WASDKObjectID.WA_SpO2DataID, DataStatus.DS_ERROR, 6, "No probe", "Attach the sensor.");

        host.Sdk.Devices.Plug(device);
        var lines = host.Take();
        // The failures carry the codes 1 and 6, and the log gives each one its own class ID, 17
        // and 31.
        Assert.Contains("log GetFirmwareVersion(): Module: Main firmware, Version: 2.4.1", lines);
        // The temperature, which has no reading at all, logs no error.
        Assert.Equal(new[]
        {
            "log Error Code: 1\nError ClassID: 17\nError Text: Aborted\nError Description: Stopped by the user.",
            "log Error Code: 6\nError ClassID: 31\nError Text: No probe\nError Description: Attach the sensor."
        }, lines.Where(l => l.StartsWith("log Error")));
    }

    [Fact]
    public void Uninitialize_disconnects_so_devices_are_no_longer_followed()
    {
        var host = new Host();
        host.Plugin.Initialize();

        Assert.True(host.Plugin.Uninitialize());
        Assert.False(host.Sdk.IsConnected());
        // After Uninitialize, an arrival produces no callback lines at all.
        host.Sdk.Devices.Plug(new Device("dev-1"));
        Assert.Empty(host.Take());
    }
}
