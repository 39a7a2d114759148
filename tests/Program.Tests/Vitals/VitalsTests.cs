/*
 * Checks the declarations against a simulated vitals service that reports a given list of source
 * IDs. Arrival, removal and scan-complete events feed one list, and a reset event shows when the
 * first scan has finished. The test then checks how a rescan compares the old device list with the
 * new one.
 */
using System.Runtime.InteropServices;
using AlbeVex;
using VitalsSdk;
using Xunit;

namespace Program.Tests.Vitals;

public class VitalsTests
{
    // Events, scan, connect, device list, disconnect and error codes through the declarations.
    [Fact]
    public void ScanRaisesArrivalRemovalAndCompleteAndConnectListsAndFailsWithErrorCodes()
    {
        var pluggedIn = new List<string> { "VS-A", "VS-B" };
        AlbeVex.Vitals vitals = new SimulatedVitals(pluggedIn);
        var events = new List<string>();
        using var scanned = new ManualResetEventSlim();
        vitals.OnDeviceArrival += id => events.Add("+" + id);
        vitals.OnDeviceRemoval += id => events.Add("-" + id);
        vitals.OnDeviceScanComplete += () => { events.Add("complete"); scanned.Set(); };

        // Before any scan, Connect throws a COMException whose HResult converts to NoDevices.
        var noDevices = Assert.Throws<COMException>(() => vitals.Connect());
        Assert.Equal(ObdeLiaErrCode.NoDevices, (ObdeLiaErrCode)noDevices.HResult);

        vitals.ScanDevices();
        Assert.True(scanned.Wait(TimeSpan.FromSeconds(5)));
        // Connect returns the first device found, VS-A.
        Assert.Equal("VS-A", vitals.Connect().SourceId);
        IDevices devices = vitals.GetDevices();
        Assert.Equal(new[] { "VS-A", "VS-B" }, Enumerable.Range(0, devices.Count).Select(i => devices.Item(i).SourceId));
        vitals.Disconnect();

        pluggedIn.Remove("VS-B");
        // In the second scan, VS-A raises no second arrival. Only VS-B's removal is reported, then
        // complete.
        vitals.ScanDevices(true);
        Assert.Equal(new[] { "+VS-A", "+VS-B", "complete", "-VS-B", "complete" }, events);
        Assert.Equal(1, vitals.GetDevices().Count);
    }
}
