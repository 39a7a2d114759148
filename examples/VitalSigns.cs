// Example 005: does the COM host's part for the vital-signs plug-in. It hands the plug-in five
// native callbacks, starts capture, lets a stand-in monitor arrive with readings given here, prints
// what the callbacks receive for a few seconds, then lets the monitor go and shuts down.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MelreFen;
using WelchAllynSdk;
using WelchAllynSDKWrapper;

static unsafe class VitalSigns
{
    public static int Run()
    {
        var sdk = new Connectivity();
        var plugin = new WelchAllynControlClass(sdk);
        plugin.SetNIBPCallback((IntPtr)(delegate* unmanaged<int, int, int, int, void>)&OnNIBP);
        plugin.SetSpO2Callback((IntPtr)(delegate* unmanaged<int, int, void>)&OnSpO2);
        plugin.SetTemperatureCallback((IntPtr)(delegate* unmanaged<float, void>)&OnTemperature);
        plugin.SetClearCallback((IntPtr)(delegate* unmanaged<void>)&OnClear);
        plugin.SetLogCallback((IntPtr)(delegate* unmanaged<byte*, int, void>)&OnLog);

        if (!plugin.Initialize())
        {
            return 1;
        }
        plugin.StartDataCapture();

        var monitor = new Device("monitor-01");
        monitor.AddModule(ModuleSpecies.DEVICE_FIRMWARE, "Main firmware", "2.4.1");
        monitor.AddNIBP(121, 79, 68);
        monitor.AddSpO2(68, 98);
        monitor.AddTemperature(36.8f);
        Print("monitor arrives");
        sdk.Devices.Plug(monitor);

        // The plug-in polls once a second from the arrival on; each step lands between two polls.
        Thread.Sleep(500);
        monitor.AddFailure(WASDKObjectID.WA_NIBPDataID, DataStatus.DS_ERROR, 6, "Kinked tube", "Check the hose between the cuff and the monitor.");
        monitor.AddSpO2(71, 97);
        Thread.Sleep(1000);
        monitor.AddTemperature(37.2f);
        Thread.Sleep(2000);

        Print("monitor leaves");
        sdk.Devices.Unplug(monitor);
        plugin.StopDataCapture();
        bool done = plugin.Uninitialize();
        Print("uninitialized: " + done + ", connected: " + sdk.IsConnected());
        return done ? 0 : 1;
    }

    [UnmanagedCallersOnly]
    static void OnNIBP(int systolic, int diastolic, int heartRate, int map)
    {
        Print($"NIBP {systolic}/{diastolic} mmHg, MAP {map}, HR {heartRate}");
    }

    [UnmanagedCallersOnly]
    static void OnSpO2(int heartRate, int saturation)
    {
        Print($"SpO2 {saturation} %, HR {heartRate}");
    }

    [UnmanagedCallersOnly]
    static void OnTemperature(float temperature)
    {
        Print($"temperature {temperature:0.0}");
    }

    [UnmanagedCallersOnly]
    static void OnClear()
    {
        Print("clear");
    }

    [UnmanagedCallersOnly]
    static void OnLog(byte* value, int length)
    {
        Print("log: " + Marshal.PtrToStringAnsi((IntPtr)value, length).Replace("\n", "\n" + new string(' ', 14)));
    }

    static void Print(string line)
    {
        Console.WriteLine($"{s_clock.Elapsed.TotalSeconds,5:0.00}s  {line}");
    }

    static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();
}
