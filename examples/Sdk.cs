// Example for 003: scan for the stethoscope, pair and connect, stream a few seconds of audio and
// record them to a WAV file, printing battery, firmware and sample rate, then disconnect. The
// stethoscope is a simulated Core 2 put on the simulated radio here, playing the WAV file given
// as the first argument (a 150 Hz tone without one).
using Ixsavio.Sdk;
using SimulatedBluetooth;

static class SdkExample
{
    const int Seconds = 3;

    public static int Run(string[] args)
    {
        string? input = args.Length > 0 ? args[0] : null;
        // Without a second argument the recording goes to a fixed file name in the temp folder;
        // GetFullPath makes the path printed at the end absolute.
        string output = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "ixsavio-recording.wav"));

        using SimulatedStethoscope stethoscope = new SimulatedStethoscope(StethoscopeModel.Core2, 0x00C0FFEE0003) { BatteryLevel = 80 };
        // A WAV file given as the first argument is played as it is; otherwise the stethoscope
        // plays SampleRate samples, one second, of a 150 Hz sine at amplitude 8000 out of the
        // 32767 a short can hold.
        stethoscope.Audio = input != null
            ? SimulatedStethoscope.ReadWav(input)
            : Enumerable.Range(0, SimulatedStethoscope.SampleRate).Select(i => (short)(8000 * Math.Sin(2 * Math.PI * 150 * i / SimulatedStethoscope.SampleRate))).ToArray();
        SimulatedRadio.Default.Add(stethoscope.Peripheral);

        using IxsavioDeviceManager manager = new IxsavioDeviceManager();
        TaskCompletionSource<IIxsavioDevice> found = new TaskCompletionSource<IIxsavioDevice>();
        // The event can fire once per device found, so TrySetResult keeps the first device and
        // ignores later calls.
        manager.IxsavioDeviceAdded += (_, e) =>
        {
            Console.WriteLine($"Found: {e.IxsavioDevice.Name} ({e.IxsavioDevice.Id}), {e.IxsavioDevice.DeviceType}");
            found.TrySetResult(e.IxsavioDevice);
        };
        manager.StartBleScan();
        // If nothing is found within 10 seconds, WaitAsync faults with a TimeoutException, which
        // Result throws wrapped in an AggregateException.
        IIxsavioDevice device = found.Task.WaitAsync(TimeSpan.FromSeconds(10)).Result;
        manager.StopBleScan();

        device.SampleRateUpdate += (_, e) => { if (e.SamplesPerSecond > 0) { Console.WriteLine($"Sample rate: {e.SamplesPerSecond} packets/s, {e.TotalSamples} in all"); } };
        device.BatteryLevelChanged += (_, e) => Console.WriteLine($"Battery: {e.Level}%");
        // A fractional progress near each quarter passes this test; for example 25.4 % 25 is 0.4,
        // so lines print around 0, 25, 50, 75 and 100 percent.
        device.RecordingProgress += (_, e) => { if (e.Progress % 25 < 1) { Console.WriteLine($"Recording: {e.Progress}%"); } };
        ManualResetEventSlim recorded = new ManualResetEventSlim();
        device.RecordingCompleted += (_, _) => recorded.Set();
        long bytes = 0;
        // The handler may run on another thread than Run, so the byte count is updated and read
        // through Interlocked.
        device.DeviceDataReceived += (_, e) => Interlocked.Add(ref bytes, e.Data.StethoscopeData.Count);

        // Pairing comes before connecting, and streaming must be running before StartRecording so
        // that the recording gets data.
        device.PairAsync().Wait();
        device.ConnectAsync().Wait();
        Console.WriteLine($"Paired: {stethoscope.Peripheral.IsPaired}, state: {device.State}");
        Console.WriteLine($"Firmware: {device.FirmwareVersion}");

        device.StartStreamDataAsync().Wait();
        device.StartRecording(output, Seconds);
        // Waits at most Seconds + 5, 8 seconds, for RecordingCompleted.
        bool completed = recorded.Wait(TimeSpan.FromSeconds(Seconds + 5));
        device.StopStreamingDataAsync().Wait();
        // The byte count is halved on the assumption of two bytes per sample.
        Console.WriteLine($"Streamed {Interlocked.Read(ref bytes) / 2} samples; {(completed ? "recorded" : "did not finish")} {output}");

        device.DisconnectAsync().Wait();
        Console.WriteLine($"disconnected: {!stethoscope.Peripheral.IsConnected}");
        // SimulatedRadio.Default is static and shared, so the peripheral added earlier is taken
        // off it again.
        SimulatedRadio.Default.Remove(stethoscope.Peripheral);
        return completed ? 0 : 1;
    }
}
