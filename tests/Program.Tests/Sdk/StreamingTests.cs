/*
 * Tests audio streaming from simulated stethoscopes and holds helpers that the other test classes
 * reuse: Tone builds a sine wave, Samples turns little-endian bytes into 16-bit samples, and
 * Frequency measures pitch from zero crossings. The streaming tests check that a tone and a packet
 * rate arrive and that one skipped sequence number gives one error followed by a codec reset. They
 * also check that connecting without the data service fails and that a stream start retried after
 * failing does not handle packets twice. DelayFilter is tested on its own, with no radio involved.
 */
using Ixsavio.Sdk;
using Ixsavio.Sdk.Audio;
using Ixsavio.Sdk.Core.Exceptions;
using SimulatedBluetooth;
using Xunit;

namespace Program.Tests.Sdk;

[Collection(SimulatedRadioCollection.Name)]
public class StreamingTests
{
    /// <summary>
    /// Each sample is amplitude·sin(2π·f·i/rate), for rate·seconds samples, cast to short. The
    /// amplitude has to stay within short's range, since the unchecked cast wraps.
    /// </summary>
    internal static short[] Tone(double frequency, int amplitude, int sampleRate, double seconds)
    {
        return Enumerable.Range(0, (int)(sampleRate * seconds))
            .Select(i => (short)(amplitude * Math.Sin(2 * Math.PI * frequency * i / sampleRate)))
            .ToArray();
    }

    /// <summary>
    /// Pairs bytes low byte first, so 0x34, 0x12 gives 0x1234, and 0x00, 0xFF gives -256 through
    /// the cast to short. An odd trailing byte is dropped by the integer division.
    /// </summary>
    internal static short[] Samples(IReadOnlyList<byte> bytes)
    {
        var samples = new short[bytes.Count / 2];
        for (var i = 0; i < samples.Length; i++)
        {
            samples[i] = (short)(bytes[2 * i] | (bytes[2 * i + 1] << 8));
        }
        return samples;
    }

    /// <summary>
    /// Frequency from the rising zero crossings of the samples.
    /// </summary>
    internal static double Frequency(short[] samples, int sampleRate)
    {
        // A rising crossing is recorded at the first sample that is zero or above after a negative
        // one.
        var crossings = new List<int>();
        for (var i = 1; i < samples.Length; i++)
        {
            if (samples[i - 1] < 0 && samples[i] >= 0)
            {
                crossings.Add(i);
            }
        }
        // n crossings span n − 1 periods, so the frequency is those periods times the rate over
        // the samples from the first crossing to the last. For example, at 4000 Hz, 51 crossings
        // 800 samples apart give 50 × 4000 / 800 = 250 Hz. No crossing at all makes crossings[^1]
        // throw, and a single crossing divides 0 by 0, giving NaN.
        return (crossings.Count - 1) * (double)sampleRate / (crossings[^1] - crossings[0]);
    }

    [Fact]
    public async Task StartStreamDataAsync_DeliversTheDevicesToneAndItsRate()
    {
        using var stethoscope = new SimulatedStethoscope(StethoscopeModel.Core, 0x00A1B2C3D4E6);
        stethoscope.Audio = Tone(200, 8000, SimulatedStethoscope.SampleRate, 1);
        SimulatedRadio.Default.Add(stethoscope.Peripheral);
        try
        {
            using var manager = new IxsavioDeviceManager();
            var device = manager.CreateIxsavioDevice("00A1B2C3D4E6", IxsavioDeviceType.Core);
            await device.ConnectAsync();
            var audio = new List<byte>();
            var enough = new TaskCompletionSource();
            device.DeviceDataReceived += (_, e) =>
            {
                lock (audio)
                {
                    audio.AddRange(e.Data.StethoscopeData);
                    // At two bytes per sample this waits for 3600 samples.
                    if (audio.Count >= 2 * 3600)
                    {
                        enough.TrySetResult();
                    }
                }
            };
            var rate = new TaskCompletionSource<ushort>();
            // Zero values are skipped, and the first positive value is kept. It is checked as
            // packets per second, between 75 and 150.
            device.SampleRateUpdate += (_, e) => { if (e.SamplesPerSecond > 0) { rate.TrySetResult(e.SamplesPerSecond); } };

            await device.StartStreamDataAsync();
            var packetsPerSecond = await rate.Task.WaitAsync(TimeSpan.FromSeconds(10));
            await enough.Task.WaitAsync(TimeSpan.FromSeconds(10));
            await device.StopStreamingDataAsync();
            await device.DisconnectAsync();

            // Stopping the stream must also stop it on the stethoscope.
            Assert.False(stethoscope.IsStreaming);
            Assert.InRange(packetsPerSecond, 75, 150);
            short[] samples;
            lock (audio)
            {
                samples = Samples(audio);
            }
            // The first 800 samples are dropped. The rest must carry the 200 Hz tone within 5 Hz
            // and peak between 5000 and 11000 around the 8000 sent.
            var settled = samples.Skip(800).ToArray();
            Assert.InRange(Frequency(settled, SimulatedStethoscope.SampleRate), 195, 205);
            Assert.InRange(settled.Max(), 5000, 11000);
        }
        finally
        {
            SimulatedRadio.Default.Remove(stethoscope.Peripheral);
        }
    }

    [Fact]
    public async Task DroppedSequenceNumber_RaisesOneErrorAndTheCodecResetFollows()
    {
        using var stethoscope = new SimulatedStethoscope(StethoscopeModel.Core2, 0x00A1B2C3D4E7);
        stethoscope.Audio = Tone(300, 6000, SimulatedStethoscope.SampleRate, 1);
        SimulatedRadio.Default.Add(stethoscope.Peripheral);
        try
        {
            using var manager = new IxsavioDeviceManager();
            var device = manager.CreateIxsavioDevice("00A1B2C3D4E7", IxsavioDeviceType.Core2);
            await device.ConnectAsync();
            var errors = new List<ulong>();
            // Keeps the last and received numbers from the first event with a nonzero total, for
            // the check after the stream stops.
            var gap = new TaskCompletionSource<(byte Last, byte Received)>();
            device.SequenceNumberError += (_, e) =>
            {
                // The list is locked because the error and reset handlers run on threads other
                // than the test's and read it together.
                lock (errors) { errors.Add(e.TotalSequenceNumberErrors); }
                if (e.TotalSequenceNumberErrors > 0) { gap.TrySetResult((e.LastSequenceNumber, e.SequenceNumber)); }
            };
            var resetAfterError = new TaskCompletionSource();
            // Completes only on a codec reset that comes after a nonzero error total, so any reset
            // before the gap does not count.
            device.CodecReset += (_, _) => { lock (errors) { if (errors.Any(total => total > 0)) { resetAfterError.TrySetResult(); } } };

            await device.StartStreamDataAsync();
            // Past 15 packets the 4-bit sequence numbers have wrapped, which is no error.
            await Task.Delay(300);
            lock (errors)
            {
                // Events with a total of zero may arrive, but none may carry a nonzero total
                // before a number is skipped.
                Assert.DoesNotContain(errors, total => total > 0);
            }
            stethoscope.SkipSequenceNumber();
            await resetAfterError.Task.WaitAsync(TimeSpan.FromSeconds(5));
            await device.StopStreamingDataAsync();

            // The stethoscope must see exactly one codec reset.
            Assert.Equal(1, stethoscope.CodecResets);
            // The event names the last good number and the one received, with one number lost between.
            var (last, received) = await gap.Task;
            // Worked example: if the last good number was 15, then 0 is the lost number and 1 is
            // received, and (15 + 2) & 0xF = 1.
            Assert.Equal((last + 2) & 0xF, received);
            lock (errors)
            {
                // The total must rise above zero in exactly one event, for the one skipped number.
                Assert.Equal(1, errors.Count(total => total > 0));
            }
        }
        finally
        {
            SimulatedRadio.Default.Remove(stethoscope.Peripheral);
        }
    }

    [Fact]
    public void DelayFilter_ReturnsEachSampleFrameSizeCallsLater()
    {
        // A frame size of 3 delays each sample by three calls, and the first three outputs are
        // default(short), zero.
        var delay = new DelayFilter<short>(3);

        // Select calls FilterSample once per input in order, and ToArray forces all six calls.
        var output = new short[] { 1, 2, 3, 4, 5, 6 }.Select(delay.FilterSample).ToArray();

        Assert.Equal(new short[] { 0, 0, 0, 1, 2, 3 }, output);
    }

    [Fact]
    public async Task ConnectAsync_DataServiceMissing_FailsAndLeavesTheDeviceNotConnected()
    {
        var peripheral = new SimulatedPeripheral(0x00A1B2C3D4F3, "Ixsavio Core");
        SimulatedRadio.Default.Add(peripheral);
        try
        {
            using var manager = new IxsavioDeviceManager();
            var device = manager.CreateIxsavioDevice("00A1B2C3D4F3", IxsavioDeviceType.Core);

            // A plain peripheral with no stethoscope data service must make connect throw
            // IxsavioDeviceConnectException.
            await Assert.ThrowsAsync<IxsavioDeviceConnectException>(() => device.ConnectAsync());

            Assert.False(device.State.HasFlag(DeviceState.Connected));
            // On the device that failed to connect, starting the stream must return without
            // throwing and must not set Subscribed.
            await device.StartStreamDataAsync();
            Assert.False(device.State.HasFlag(DeviceState.Subscribed));
        }
        finally
        {
            SimulatedRadio.Default.Remove(peripheral);
        }
    }

    [Fact]
    public async Task StartStreamDataAsync_RetriedAfterEnablingFailed_HandlesEachPacketOnce()
    {
        using var stethoscope = new SimulatedStethoscope(StethoscopeModel.Core, 0x00A1B2C3D4F4);
        stethoscope.Audio = Tone(200, 8000, SimulatedStethoscope.SampleRate, 1);
        SimulatedRadio.Default.Add(stethoscope.Peripheral);
        try
        {
            using var manager = new IxsavioDeviceManager();
            var device = manager.CreateIxsavioDevice("00A1B2C3D4F4", IxsavioDeviceType.Core);
            await device.ConnectAsync();
            var errors = 0;
            // Interlocked, because the counters are updated from event threads while the test
            // thread reads them at the end.
            device.SequenceNumberError += (_, e) => { if (e.TotalSequenceNumberErrors > 0) { Interlocked.Increment(ref errors); } };
            var packets = 0;
            var enough = new TaskCompletionSource();
            device.DeviceDataReceived += (_, _) => { if (Interlocked.Increment(ref packets) >= 50) { enough.TrySetResult(); } };

            // With the radio off, starting the stream must fail with some exception, of any type.
            // The radio is switched back on in finally so it is not left off for later tests.
            SimulatedRadio.Default.IsOn = false;
            try
            {
                await Assert.ThrowsAnyAsync<Exception>(() => device.StartStreamDataAsync());
            }
            finally
            {
                SimulatedRadio.Default.IsOn = true;
            }
            // The retry on the same device must then stream fifty packets with no sequence error
            // and no codec reset.
            await device.StartStreamDataAsync();
            await enough.Task.WaitAsync(TimeSpan.FromSeconds(5));
            await device.StopStreamingDataAsync();

            Assert.Equal(0, errors);
            Assert.Equal(0, stethoscope.CodecResets);
        }
        finally
        {
            SimulatedRadio.Default.Remove(stethoscope.Peripheral);
        }
    }
}
