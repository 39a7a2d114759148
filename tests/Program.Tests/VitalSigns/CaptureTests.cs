using WelchAllynSdk;
using Xunit;

namespace Program.Tests.VitalSigns;

/// <summary>
/// How capture follows the device: started before any device, it waits for one; a removal stops
/// the polls but leaves capture on, so the next arrival polls again.
/// </summary>
[Collection("VitalSigns")]
public class CaptureTests
{
    [Fact]
    public void Capture_started_before_a_device_polls_from_its_arrival_and_resumes_after_removal()
    {
        var host = new Host();
        host.Plugin.Initialize();
        host.Plugin.StartDataCapture();

        var device = new Device("dev-1");
        host.Sdk.Devices.Plug(device);
        device.AddSpO2(70, 97);
        Assert.True(host.WaitFor("SpO2 97"));

        host.Sdk.Devices.Unplug(device);
        device.AddSpO2(71, 96);
        Thread.Sleep(1300);
        Assert.DoesNotContain(host.Take(), l => l.StartsWith("SpO2"));

        host.Sdk.Devices.Plug(device);
        Assert.Contains("SpO2 96 HR 71", host.Take());
        device.AddSpO2(72, 95);
        Assert.True(host.WaitFor("SpO2 95"));
        host.Plugin.StopDataCapture();
    }

    [Fact]
    public void Capture_started_twice_stops_with_one_StopDataCapture()
    {
        var host = new Host();
        host.Plugin.Initialize();
        var device = new Device("dev-1");
        host.Sdk.Devices.Plug(device);

        host.Plugin.StartDataCapture();
        host.Plugin.StartDataCapture();
        host.Plugin.StopDataCapture();
        host.Take();
        device.AddNIBP(130, 85, 75);
        Thread.Sleep(1300);
        Assert.DoesNotContain(host.Take(), l => l.StartsWith("NIBP"));
    }
}
