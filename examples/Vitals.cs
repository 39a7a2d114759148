// 004 AlbeVex: the Vitals SDK through its interop declarations, over the stand-in in stubs/VitalsSdk.
// Arguments: ids of the devices plugged in (two by default). The last one is unplugged before a
// second scan.
using System.Runtime.InteropServices;
using AlbeVex;
using VitalsSdk;

static class VitalsExample
{
    public static int Run(string[] args)
    {
        // The same list is given to SimulatedVitals and is shortened further down, before the
        // second scan.
        var pluggedIn = new List<string>(args.Length > 0 ? args : ["VS-0001", "VS-0002"]);
        Vitals vitals = new SimulatedVitals(pluggedIn);
        using var scanned = new AutoResetEvent(false);
        vitals.OnDeviceArrival += id => Console.WriteLine($"arrival: {id}");
        vitals.OnDeviceRemoval += id => Console.WriteLine($"removal: {id}");
        vitals.OnDeviceScanComplete += () => { Console.WriteLine("scan complete"); scanned.Set(); };

        // Connecting before any scan is expected to fail with a COMException; its HResult is cast
        // to ObdeLiaErrCode to print the error name.
        try
        {
            vitals.Connect();
        }
        catch (COMException e)
        {
            Console.WriteLine($"connect before a scan failed: {(ObdeLiaErrCode)e.HResult} (0x{e.HResult:X8})");
        }

        vitals.ScanDevices();
        // The scan-complete handler sets this event; after 5 seconds without it the example
        // returns 1.
        if (!scanned.WaitOne(TimeSpan.FromSeconds(5)))
        {
            Console.Error.WriteLine("no scan complete");
            return 1;
        }
        IDevice device = vitals.Connect();
        Console.WriteLine($"connected: {device.SourceId}");
        IDevices devices = vitals.GetDevices();
        // Item is indexed from 0 to Count - 1.
        for (int i = 0; i < devices.Count; i++)
        {
            Console.WriteLine($"device {i}: {devices.Item(i).SourceId}");
        }
        vitals.Disconnect();
        Console.WriteLine("disconnected");

        pluggedIn.RemoveAt(pluggedIn.Count - 1);
        // No wait on scanned follows this scan, so the count below is read right after the call
        // returns.
        vitals.ScanDevices(true);
        Console.WriteLine($"devices now: {vitals.GetDevices().Count}");
        return 0;
    }
}
