// Example for 001: does Unity's part with the plug-in and no more. It hands the plug-in native
// callbacks as function pointers, then Initialize, StartScanning, Connect, SetGain, audio capture
// for a few seconds into a file, and Disconnect, printing every callback. The stethoscope is a
// simulated Ixsavio Core on the simulated radio, playing a 200 Hz tone.
// Args: [output file] [gone | unknown]. "gone" takes the stethoscope out of range while it
// streams; "unknown" connects to an id that no device has.
using System.Runtime.InteropServices;
using EvbeRia;
using SimulatedBluetooth;

static unsafe class StethoscopeExample
{
    /// <summary>
    /// Same six bytes as the address string given to RobotBleConfig before Initialize; change both
    /// together.
    /// </summary>
    const ulong Address = 0x00A0C8F1E2D3;
    /// <summary>
    /// No simulated device has this id; "unknown" mode uses it to show a failed Connect.
    /// </summary>
    const string UnknownId = "00:11:22:33:44:55";

    /// <summary>
    /// The callbacks are static UnmanagedCallersOnly methods that can capture nothing, so they
    /// share state through these static fields. OnReadData writes nothing while s_audio is null.
    /// </summary>
    static FileStream? s_audio;
    static int s_chunks;
    /// <summary>
    /// Set by OnUpdateList whenever a device is added, so the last one added wins; it stays "" if
    /// the scan lists nothing.
    /// </summary>
    static string s_listedId = "";

    public static int Run(string[] args)
    {
        // Example: for args ["out.raw", "gone"], mode is "gone" and output is "out.raw". For
        // ["gone"] alone, output falls back to stethoscope.raw in the temp folder.
        string mode = args.FirstOrDefault(a => a == "gone" || a == "unknown") ?? "";
        string output = args.FirstOrDefault(a => a != mode) ?? Path.Combine(Path.GetTempPath(), "stethoscope.raw");

        using SimulatedStethoscope stethoscope = new SimulatedStethoscope(StethoscopeModel.Core, Address);
        // SampleRate samples make one second of sound, peaking at 8000 of the 32767 a short
        // allows. Example: at a quarter period, i = SampleRate/800, the sine is 1, so the sample
        // is 8000.
        stethoscope.Audio = Enumerable.Range(0, SimulatedStethoscope.SampleRate)
            .Select(i => (short)(8000 * Math.Sin(2 * Math.PI * 200 * i / SimulatedStethoscope.SampleRate))).ToArray();
        SimulatedRadio.Default.Add(stethoscope.Peripheral);

        // Unity's part from here on: it knows the plug-in only through its interface.
        IxsavioStethoscopeControl control = new IxsavioStethoscopeControlClass();
        // The address of a static UnmanagedCallersOnly method never moves, so unlike
        // Marshal.GetFunctionPointerForDelegate there is no delegate to keep alive. The long
        // carries the raw pointer.
        control.SetStethoscopeLogCallback((long)(delegate* unmanaged<byte*, int, void>)&OnLog);
        control.SetStethoscopeFatalErrorCallback((long)(delegate* unmanaged<byte*, int, void>)&OnFatalError);
        control.SetStethoscopeExceptionCallback((long)(delegate* unmanaged<byte*, int, void>)&OnException);
        control.SetStethoscopeUnhandledExceptionCallback((long)(delegate* unmanaged<byte*, int, void>)&OnUnhandledException);
        control.SetStethoscopeBatteryLevelChangedCallback((long)(delegate* unmanaged<int, void>)&OnBatteryLevel);
        control.SetStethoscopeSignalLevelChangedCallback((long)(delegate* unmanaged<int, void>)&OnSignalLevel);
        control.SetStethoscopeSignalLevelSupportedCallback((long)(delegate* unmanaged<int, void>)&OnSignalLevelSupported);
        control.SetStethoscopeSampleRateChangedCallback((long)(delegate* unmanaged<int, void>)&OnSampleRate);
        control.SetStethoscopeUpdateNameCallback((long)(delegate* unmanaged<byte*, int, void>)&OnUpdateName);
        // The pointer type must match the five arguments the plug-in passes: id bytes, id length,
        // name bytes, name length and the add flag.
        control.SetStethoscopeUpdateListCallback((long)(delegate* unmanaged<byte*, int, byte*, int, int, void>)&OnUpdateList);
        control.SetStethoscopeReadDataCallback((long)(delegate* unmanaged<byte*, int, void>)&OnReadData);
        control.SetStethoscopeReadDataStoppedCallback((long)(delegate* unmanaged<byte*, int, void>)&OnReadDataStopped);

        // The configuration the host sets before the plug-in's adapter starts: the address of the
        // stethoscope it is to reach.
        RobotBleConfig.TargetDeviceAddress = "00:A0:C8:F1:E2:D3";
        // All callbacks are set before Initialize, so any callback the plug-in makes during
        // startup reaches a handler.
        control.Initialize();
        Console.WriteLine($"StartScanning: {control.StartScanning()}");
        // One second of scanning, during which OnUpdateList can fill s_listedId.
        Thread.Sleep(1000);
        Console.WriteLine($"StopScanning: {control.StopScanning()}");

        string id = mode == "unknown" ? UnknownId : s_listedId;
        Console.WriteLine($"Connect(2, \"{id}\")");
        // The id is passed by ref; the line after this prints the id as the plug-in left it.
        bool connected = control.Connect(2, ref id);
        Console.WriteLine($"Connect: {connected}, id \"{id}\"");
        if (connected)
        {
            Console.WriteLine($"SetGain(3): {control.SetGain(3)}");
            using (s_audio = File.Create(output))
            {
                Console.WriteLine($"StartOrStopAudioCapture(true): {control.StartOrStopAudioCapture(true)}");
                if (mode == "gone")
                {
                    // In "gone" mode, streaming runs for 1.5 s, then the device is removed and the
                    // run waits 6 s, giving the read-stopped callback time to report.
                    Thread.Sleep(1500);
                    Console.WriteLine("The stethoscope goes out of range");
                    SimulatedRadio.Default.Remove(stethoscope.Peripheral);
                    Thread.Sleep(6000);
                }
                else
                {
                    Thread.Sleep(3000);
                }
                Console.WriteLine($"StartOrStopAudioCapture(false): {control.StartOrStopAudioCapture(false)}");
            }
            // FileInfo is read after the using block has closed the file, so the length includes
            // everything written.
            Console.WriteLine($"{s_chunks} chunks, {new FileInfo(output).Length} bytes written to {output}");
        }
        Console.WriteLine($"Disconnect: {control.Disconnect()}");
        SimulatedRadio.Default.Remove(stethoscope.Peripheral);
        // Exit code 0 means Connect went as intended: success normally, or any outcome in
        // "unknown" mode, where a failure is expected. Otherwise the code is 1.
        return connected || mode == "unknown" ? 0 : 1;
    }

    /// <summary>
    /// The text is read up to the first NUL and the length argument is ignored; a null pointer
    /// gives "".
    /// </summary>
    static string Text(byte* value) => Marshal.PtrToStringAnsi((IntPtr)value) ?? "";

    [UnmanagedCallersOnly]
    static void OnLog(byte* message, int length) => Console.WriteLine($"  log: {Text(message)}");

    [UnmanagedCallersOnly]
    static void OnFatalError(byte* message, int length) => Console.WriteLine($"  FATAL: {Text(message)}");

    /// <summary>
    /// Only the first line of the exception text is printed, which drops any stack trace lines
    /// after it.
    /// </summary>
    [UnmanagedCallersOnly]
    static void OnException(byte* message, int length) => Console.WriteLine($"  exception: {Text(message).Split('\n')[0]}");

    [UnmanagedCallersOnly]
    static void OnUnhandledException(byte* message, int length) => Console.WriteLine($"  unhandled exception: {Text(message).Split('\n')[0]}");

    [UnmanagedCallersOnly]
    static void OnBatteryLevel(int level) => Console.WriteLine($"  battery level: {level}");

    [UnmanagedCallersOnly]
    static void OnSignalLevel(int level) => Console.WriteLine($"  signal level: {level}");

    /// <summary>
    /// The plug-in passes a flag as an int; any nonzero value counts as supported.
    /// </summary>
    [UnmanagedCallersOnly]
    static void OnSignalLevelSupported(int supported) => Console.WriteLine($"  signal level supported: {supported != 0}");

    [UnmanagedCallersOnly]
    static void OnSampleRate(int rate) => Console.WriteLine($"  sample rate: {rate}");

    [UnmanagedCallersOnly]
    static void OnUpdateName(byte* name, int length) => Console.WriteLine($"  name: {Text(name)}");

    [UnmanagedCallersOnly]
    static void OnUpdateList(byte* id, int idLength, byte* name, int nameLength, int add)
    {
        // A nonzero add means the device was added to the list, and zero means it was removed.
        Console.WriteLine($"  list {(add != 0 ? "add" : "remove")}: {Text(id)} {Text(name)}");
        if (add != 0)
        {
            s_listedId = Text(id);
        }
    }

    [UnmanagedCallersOnly]
    static void OnReadData(byte* bytes, int count)
    {
        // The span covers native memory that is valid only during this call; Write copies the
        // bytes into the file before returning.
        s_audio?.Write(new ReadOnlySpan<byte>(bytes, count));
        // s_chunks is incremented before it is printed, so the first chunk is numbered 1, and the
        // final count is printed after capture stops.
        Console.WriteLine($"  audio chunk {++s_chunks}: {count} bytes");
    }

    [UnmanagedCallersOnly]
    static void OnReadDataStopped(byte* message, int length) => Console.WriteLine($"  read stopped: \"{Text(message).Split('\n')[0]}\"");
}
