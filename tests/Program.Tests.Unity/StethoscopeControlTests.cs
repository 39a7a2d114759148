/*
 * Drives IxsavioStethoscopeControlClass through the entry points Unity uses. The constructor
 * registers static [UnmanagedCallersOnly] methods as function pointers, and each of them turns its
 * call into one text line in a shared static queue; audio chunks also add their decoded samples to
 * a shared list. Tests assert on those lines and samples. Each test puts a simulated Core
 * stethoscope on the default radio, gives it one second of a 200 Hz sine, points RobotBleConfig at
 * it and initializes the control. Dispose stops capture, disconnects and takes the dongle and the
 * peripheral off the radio.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using EvbeRia;
using Ixsavio.Sdk.Ble.Core;
using SimulatedBluetooth;
using Xunit;

namespace Program.Tests.Unity;

/// <summary>
/// IxsavioStethoscopeControlClass as Unity drives it: native callbacks as
/// function pointers, a simulated Ixsavio Core on the simulated radio playing a 200 Hz tone.
/// </summary>
public sealed unsafe class StethoscopeControlTests : IDisposable
{
    /// <summary>
    /// Holds the same 48-bit value given to m_stethoscope, written as colon-separated hex bytes, so
    /// it equals the id the control reports for that peripheral.
    /// </summary>
    private const string Id = "00:A0:C8:F1:E2:D4";
    private const int ToneHz = 200;

    /// <summary>
    /// This is static because the unmanaged callbacks cannot reach an instance. Each callback adds
    /// one line here, such as "chunk 400" or "battery level 87". It is a ConcurrentQueue because
    /// the control raises callbacks on its own threads while the test thread reads.
    /// </summary>
    private static readonly ConcurrentQueue<string> s_events = new();
    /// <summary>
    /// Every reader and writer locks this list itself, because OnReadData appends from the
    /// control's thread while the test helpers count and scan it.
    /// </summary>
    private static readonly List<short> s_samples = new();
    /// <summary>
    /// This is how long OnSampleRate blocks when the reported rate is zero. Only one test sets it,
    /// and each constructor resets it.
    /// </summary>
    private static int s_sampleRateZeroDelayMs;

    private readonly SimulatedStethoscope m_stethoscope = new(StethoscopeModel.Core, 0x00A0C8F1E2D4);
    private readonly IxsavioStethoscopeControl m_control;

    public StethoscopeControlTests()
    {
        // The static state outlives each test instance, so it is cleared before the control can
        // raise any callback for this test.
        s_events.Clear();
        s_sampleRateZeroDelayMs = 0;
        lock (s_samples)
        {
            s_samples.Clear();
        }
        // Index i lands at i/SampleRate seconds, so SampleRate samples hold exactly 200 periods. A
        // peak of 3000 leaves room for gain 3, which gives 9000, within the short range.
        m_stethoscope.Audio = Enumerable.Range(0, SimulatedStethoscope.SampleRate)
            .Select(i => (short)(3000 * Math.Sin(2 * Math.PI * ToneHz * i / SimulatedStethoscope.SampleRate))).ToArray();
        // The peripheral is on the radio before Initialize, so scans and connects in every test
        // can find it.
        SimulatedRadio.Default.Add(m_stethoscope.Peripheral);

        // StopConnecting_EndsAConnectThatFindsNothing overwrites this with an empty string, which
        // leaves a connect with an empty id with nothing to find.
        RobotBleConfig.TargetDeviceAddress = Id;
        m_control = new IxsavioStethoscopeControlClass();
        // Each method is cast to an unmanaged function pointer and passed as a long. All of them
        // are set before Initialize, so reports from Initialize onward reach the queue.
        m_control.SetStethoscopeLogCallback((long)(delegate* unmanaged<byte*, int, void>)&OnLog);
        m_control.SetStethoscopeFatalErrorCallback((long)(delegate* unmanaged<byte*, int, void>)&OnFatalError);
        m_control.SetStethoscopeExceptionCallback((long)(delegate* unmanaged<byte*, int, void>)&OnException);
        m_control.SetStethoscopeUnhandledExceptionCallback((long)(delegate* unmanaged<byte*, int, void>)&OnUnhandledException);
        m_control.SetStethoscopeBatteryLevelChangedCallback((long)(delegate* unmanaged<int, void>)&OnBatteryLevel);
        m_control.SetStethoscopeSignalLevelChangedCallback((long)(delegate* unmanaged<int, void>)&OnSignalLevel);
        m_control.SetStethoscopeSignalLevelSupportedCallback((long)(delegate* unmanaged<int, void>)&OnSignalLevelSupported);
        m_control.SetStethoscopeSampleRateChangedCallback((long)(delegate* unmanaged<int, void>)&OnSampleRate);
        m_control.SetStethoscopeUpdateNameCallback((long)(delegate* unmanaged<byte*, int, void>)&OnUpdateName);
        // This callback gets the id and the name, each with its length, and a flag that is
        // non-zero for an addition and zero for a removal.
        m_control.SetStethoscopeUpdateListCallback((long)(delegate* unmanaged<byte*, int, byte*, int, int, void>)&OnUpdateList);
        m_control.SetStethoscopeReadDataCallback((long)(delegate* unmanaged<byte*, int, void>)&OnReadData);
        m_control.SetStethoscopeReadDataStoppedCallback((long)(delegate* unmanaged<byte*, int, void>)&OnReadDataStopped);
        m_control.Initialize();
    }

    public void Dispose()
    {
        // Return values are ignored, so Dispose also works after tests that never connected.
        // Capture stops and the link drops while the peripheral is still on the radio.
        m_control.StartOrStopAudioCapture(false);
        m_control.Disconnect();
        // The dongle flag lives on the shared default radio, so it is cleared for the tests that
        // follow.
        SimulatedRadio.Default.DonglePresent = false;
        SimulatedRadio.Default.Remove(m_stethoscope.Peripheral);
        m_stethoscope.Dispose();
    }

    [Fact]
    public void StartScanning_ListsTheStethoscope()
    {
        Assert.True(m_control.StartScanning());
        // No wait comes before this check, so the list line must already be queued when
        // StartScanning returns.
        Assert.Contains($"list add {Id} Ixsavio Core", s_events);
        Assert.True(m_control.StopScanning());
    }

    [Fact]
    public void ConnectWithoutId_ConnectsToTheFirstFoundAndNamesIt()
    {
        Assert.True(m_control.StartScanning());
        // An empty id asks Connect for the first stethoscope found, and the id actually used comes
        // back through ref.
        string id = "";

        Assert.True(m_control.Connect(1, ref id));

        Assert.Equal(Id, id);
        Assert.True(m_stethoscope.Peripheral.IsConnected);
        Assert.Contains("name Ixsavio Core", s_events);
        // Without the dongle, signal level is reported as unsupported.
        // DonglePluggedIn_ScanFindsTheStethoscopeThroughItAndReportsSignalLevel expects 1.
        Assert.Contains("signal level supported 0", s_events);
    }

    [Fact]
    public void ConnectWithNullIdThroughTheDongle_ConnectsToTheFirstFound()
    {
        // With the dongle present, a null id connects without a prior StartScanning.
        SimulatedRadio.Default.DonglePresent = true;
        string id = null!;

        Assert.True(m_control.Connect(1, ref id));

        Assert.Equal(Id, id);
    }

    [Fact]
    public void ConnectThatSucceedsOnItsSecondAttempt_ReportsEachBatteryLevelOnce()
    {
        m_stethoscope.BatteryLevel = 87;
        // With the peripheral gone, the first attempt fails and raises a "Connection Error"
        // exception callback. Connect runs on Task.Run because it keeps retrying and blocks.
        SimulatedRadio.Default.Remove(m_stethoscope.Peripheral);
        string id = Id;
        var connect = Task.Run(() => m_control.Connect(1, ref id));
        WaitFor(() => s_events.Any(e => e.StartsWith("exception Connection Error")), TimeSpan.FromSeconds(5));
        // Putting the peripheral back lets a later attempt inside the same Connect call succeed.
        SimulatedRadio.Default.Add(m_stethoscope.Peripheral);

        Assert.True(connect.Result);
        Assert.True(m_control.StartOrStopAudioCapture(true));

        WaitFor(() => s_events.Contains("battery level 87"), TimeSpan.FromSeconds(5));
        // The pause gives a second report of the same level time to arrive before Assert.Single
        // requires exactly one.
        Thread.Sleep(200);
        Assert.Single(s_events, e => e == "battery level 87");
    }

    [Fact]
    public void SetGain_ScalesTheAudio()
    {
        StartStreaming(gain: 1);
        // This is the largest absolute sample value among the next 2000 samples handed to the host
        // at gain 1.
        double before = PeakOfNext(2000);

        Assert.True(m_control.SetGain(3));
        // A second of audio lets what was decoded before the change pass.
        PeakOfNext(SimulatedStethoscope.SampleRate);
        double after = PeakOfNext(2000);

        // Raising the gain from 1 to 3 should triple the peak, for example 3000 to 9000, a ratio
        // of 3.0. The window allows 10% either way.
        Assert.InRange(after / before, 2.7, 3.3);
    }

    [Fact]
    public void AudioCapture_HandsTheToneOverIn400ByteChunksUntilStopped()
    {
        StartStreaming(gain: 1);
        WaitFor(() => SampleCount() >= SimulatedStethoscope.SampleRate, TimeSpan.FromSeconds(10));

        Assert.True(m_control.StartOrStopAudioCapture(false));
        // A stop asked for by the host reports an empty message, unlike the
        // "STETHOSCOPE_READ_TIMED_OUT" of a lost link.
        Assert.Contains("read stopped ", s_events);
        // Every chunk must be exactly 400 bytes, which is 200 samples.
        Assert.DoesNotContain(s_events, e => e.StartsWith("chunk ") && e != "chunk 400");
        short[] samples;
        lock (s_samples)
        {
            // The first quarter second of samples is skipped, so start-up samples do not count
            // toward the frequency.
            samples = s_samples.Skip(SimulatedStethoscope.SampleRate / 4).ToArray();
        }
        // This counts the neighbouring pairs whose signs differ, that is, the zero crossings.
        int crossings = samples.Zip(samples.Skip(1)).Count(p => (p.First < 0) != (p.Second < 0));
        // A sine crosses zero twice per period, so crossings/2 divided by the seconds covered
        // gives the frequency. For example, 300 crossings over 0.75 s give 150 / 0.75 = 200 Hz.
        Assert.InRange(crossings / 2.0 * SimulatedStethoscope.SampleRate / samples.Length, ToneHz - 5, ToneHz + 5);
        int chunks = s_events.Count(e => e == "chunk 400");
        Thread.Sleep(200);
        // If the chunk count still grows 200 ms after the stop, the test fails, because that means
        // the capture kept delivering.
        Assert.Equal(chunks, s_events.Count(e => e == "chunk 400"));
    }

    [Fact]
    public void AdapterDisposedWhileStarted_StopsAndReportsTheLinkDown()
    {
        // The SDK's factory builds the plug-in's adapter, as the device manager has it built.
        IBleAdapter adapter = BleAdapterFactory.Instance.CreateBleAdapter();
        // Handlers record the order of events: Start is expected to raise connected True, and
        // Dispose raises connected False and then stopped.
        var seen = new List<string>();
        adapter.ConnectionStateChanged += (sender, e) => seen.Add($"connected {e.IsConnected}");
        adapter.Stopped += (sender, e) => seen.Add("stopped");
        adapter.Start();

        adapter.Dispose();

        Assert.Equal(BleAdapterStatus.Stopped, adapter.Status);
        Assert.Equal(new[] { "connected True", "connected False", "stopped" }, seen);
    }

    [Fact]
    public void AudioThatArrivesWhileTheHostHandlesTheFirstSampleRate_IsDroppedAndCaptureRuns()
    {
        // The host takes a while over the zero sample rate that starting the stream reports, so
        // audio arrives before the capture thread is created.
        s_sampleRateZeroDelayMs = 500;
        // OnSampleRate sleeps 500 ms on the control's thread for the zero rate, so audio arrives
        // before capture is ready.
        StartStreaming(gain: 1);

        // A 400-byte chunk arriving shows capture still started after the early audio was dropped.
        WaitFor(() => s_events.Contains("chunk 400"), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void StoppingCapture_EndsTheStethoscopesSubscriptionAndAStartAfterItDeliversEachPacketOnce()
    {
        StartStreaming(gain: 1);
        Assert.True(m_control.StartOrStopAudioCapture(false));

        // The stop must end the peripheral's subscription to the data characteristic, not just
        // stop handing audio over.
        Assert.False(m_stethoscope.Peripheral.Services.SelectMany(s => s.Characteristics)
            .Single(c => c.Uuid == IxsavioGattCharacteristicUuids.DataCharacteristicUuid).IsSubscribed);

        Assert.True(m_control.StartOrStopAudioCapture(true));
        PeakOfNext(SimulatedStethoscope.SampleRate);
        // Only "Sequence Error: 0" is tolerated in the log. Any other count after the restart
        // fails, which is how the test checks that each packet arrives once.
        Assert.DoesNotContain(s_events, e => e.StartsWith("log Sequence Error: ") && e != "log Sequence Error: 0");
    }

    [Fact]
    public void Streaming_ReportsBatteryAndSampleRate()
    {
        m_stethoscope.BatteryLevel = 64;
        StartStreaming(gain: 1);

        // Starting the stream first reports rate 0, so the test waits for a non-zero rate.
        WaitFor(() => s_events.Any(e => e.StartsWith("sample rate ") && e != "sample rate 0"), TimeSpan.FromSeconds(5));
        Assert.Contains("battery level 64", s_events);
    }

    [Fact]
    public void Disconnect_ReleasesTheStethoscopeWithoutFatalError()
    {
        string id = Id;
        Assert.True(m_control.Connect(1, ref id));

        Assert.True(m_control.Disconnect());

        Assert.False(m_stethoscope.Peripheral.IsConnected);
        Assert.DoesNotContain(s_events, e => e.StartsWith("fatal "));
        // A second Disconnect, with nothing connected, returns false.
        Assert.False(m_control.Disconnect());
    }

    [Fact]
    public void ConnectToAnIdNoDeviceHas_FailsAndReportsThroughLogAndExceptionCallbacks()
    {
        string id = "00:11:22:33:44:55";

        Assert.False(m_control.Connect(1, ref id));

        // The log line names the model and contains the requested id.
        Assert.Contains(s_events, e => e.StartsWith("log Connecting to the stethoscope: Ixsavio Core") && e.Contains(id));
        Assert.Contains(s_events, e => e.StartsWith("exception Connection Error"));
        Assert.False(m_stethoscope.Peripheral.IsConnected);
        // The failed attempt leaves no stethoscope behind.
        Assert.False(m_control.SetGain(2));

        // The handler the plug-in put on AppDomain.UnhandledException, as the runtime calls it.
        var handler = typeof(IxsavioStethoscopeControlClass).GetMethod("UnhandledExceptionEventHandler", BindingFlags.Instance | BindingFlags.NonPublic)!;
        // The handler is invoked by reflection with IsTerminating true. The exception's message
        // must reach the unhandled-exception callback.
        handler.Invoke(m_control, new object[] { AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(new InvalidOperationException("boom"), true) });
        Assert.Contains(s_events, e => e.StartsWith("unhandled ") && e.Contains("boom"));
    }

    [Fact]
    public void UnexpectedDisconnect_IsFatalAndCaptureTimesOut()
    {
        StartStreaming(gain: 1);

        // Pulling the peripheral mid-stream must end with a fatal error and a read timeout.
        SimulatedRadio.Default.Remove(m_stethoscope.Peripheral);

        WaitFor(() => s_events.Contains("read stopped STETHOSCOPE_READ_TIMED_OUT"), TimeSpan.FromSeconds(10));
        Assert.Contains("fatal Stethoscope was disconnected unexpectedly", s_events);
        // After the fatal disconnect no stethoscope remains, so SetGain fails.
        Assert.False(m_control.SetGain(2));
    }

    [Fact]
    public void StopConnecting_EndsAConnectThatFindsNothing()
    {
        // With no target address and an empty id, Connect only scans and finds nothing.
        RobotBleConfig.TargetDeviceAddress = "";
        string id = "";
        var stopper = Task.Run(() =>
        {
            // StopConnecting is sent from another task once scanning has started, since Connect
            // blocks the test thread.
            WaitFor(() => s_events.Contains("log Starting scanning for stethoscope"), TimeSpan.FromSeconds(5));
            m_control.StopConnecting();
        });
        var watch = System.Diagnostics.Stopwatch.StartNew();

        Assert.False(m_control.Connect(1, ref id));

        // Connect must give up within 3 s of the stop instead of waiting out its own scan.
        Assert.InRange(watch.Elapsed, TimeSpan.Zero, TimeSpan.FromSeconds(3));
        stopper.Wait();
    }

    [Fact]
    public void DonglePluggedIn_ScanFindsTheStethoscopeThroughItAndReportsSignalLevel()
    {
        // Through the dongle this RSSI is reported as the signal level.
        m_stethoscope.Peripheral.Rssi = -55;
        SimulatedRadio.Default.DonglePresent = true;

        Assert.True(m_control.StartScanning());
        WaitFor(() => s_events.Contains($"list add {Id} Ixsavio Core"), TimeSpan.FromSeconds(5));
        string id = "";
        Assert.True(m_control.Connect(1, ref id));

        Assert.Contains("signal level supported 1", s_events);
        WaitFor(() => s_events.Contains("signal level -55"), TimeSpan.FromSeconds(5));
    }

    private void StartStreaming(int gain)
    {
        string id = Id;
        // Gain is the first argument to Connect, and the connect uses the known Id.
        Assert.True(m_control.Connect(gain, ref id));
        Assert.True(m_control.StartOrStopAudioCapture(true));
    }

    /// <summary>The peak of the next <paramref name="count"/> samples handed to the host.</summary>
    private static double PeakOfNext(int count)
    {
        lock (s_samples)
        {
            // Clearing first means only samples delivered after the call are measured.
            s_samples.Clear();
        }
        WaitFor(() => SampleCount() >= count, TimeSpan.FromSeconds(10));
        lock (s_samples)
        {
            // Each short is widened to int before Math.Abs, because Math.Abs(short.MinValue)
            // throws an OverflowException.
            return s_samples.Take(count).Max(s => Math.Abs((int)s));
        }
    }

    private static int SampleCount()
    {
        lock (s_samples)
        {
            return s_samples.Count;
        }
    }

    private static void WaitFor(Func<bool> condition, TimeSpan timeout)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // The condition is checked before the deadline, so a condition met late still passes.
        // Otherwise the test fails with "timed out", polling every 20 ms.
        while (!condition())
        {
            Assert.True(watch.Elapsed < timeout, "timed out");
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// The length argument of the callbacks is ignored and the text ends at its NUL. A null pointer
    /// yields "".
    /// </summary>
    private static string Text(byte* value) => Marshal.PtrToStringAnsi((IntPtr)value) ?? "";

    [UnmanagedCallersOnly]
    private static void OnLog(byte* message, int length) => s_events.Enqueue("log " + Text(message));

    [UnmanagedCallersOnly]
    private static void OnFatalError(byte* message, int length) => s_events.Enqueue("fatal " + Text(message));

    [UnmanagedCallersOnly]
    private static void OnException(byte* message, int length) => s_events.Enqueue("exception " + Text(message));

    [UnmanagedCallersOnly]
    private static void OnUnhandledException(byte* message, int length) => s_events.Enqueue("unhandled " + Text(message));

    [UnmanagedCallersOnly]
    private static void OnBatteryLevel(int level) => s_events.Enqueue($"battery level {level}");

    [UnmanagedCallersOnly]
    private static void OnSignalLevel(int level) => s_events.Enqueue($"signal level {level}");

    [UnmanagedCallersOnly]
    private static void OnSignalLevelSupported(int supported) => s_events.Enqueue($"signal level supported {supported}");

    [UnmanagedCallersOnly]
    private static void OnSampleRate(int rate)
    {
        s_events.Enqueue($"sample rate {rate}");
        if (rate == 0)
        {
            // The sleep blocks the control's callback thread, holding it inside the callback for
            // the delay.
            Thread.Sleep(s_sampleRateZeroDelayMs);
        }
    }

    [UnmanagedCallersOnly]
    private static void OnUpdateName(byte* name, int length) => s_events.Enqueue("name " + Text(name));

    [UnmanagedCallersOnly]
    private static void OnUpdateList(byte* id, int idLength, byte* name, int nameLength, int add) =>
        s_events.Enqueue($"list {(add != 0 ? "add" : "remove")} {Text(id)} {Text(name)}");

    [UnmanagedCallersOnly]
    private static void OnReadData(byte* bytes, int count)
    {
        s_events.Enqueue($"chunk {count}");
        lock (s_samples)
        {
            // The bytes are reinterpreted as 16-bit samples in machine byte order and copied, so
            // 400 bytes become 200 samples.
            s_samples.AddRange(MemoryMarshal.Cast<byte, short>(new ReadOnlySpan<byte>(bytes, count)).ToArray());
        }
    }

    [UnmanagedCallersOnly]
    private static void OnReadDataStopped(byte* message, int length) => s_events.Enqueue("read stopped " + Text(message));
}
