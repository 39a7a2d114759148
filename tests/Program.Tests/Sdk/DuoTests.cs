/*
 * Tests the Duo stethoscope. Its ECG stream must lose the mains hum at the configured line
 * frequency while keeping a slower wave, and a scan must add it with its name and type. The
 * Amplitude helper measures how strong one frequency is in the received samples, so the filter is
 * judged by how much of each tone remains.
 */
using System.Numerics;
using Ixsavio.Sdk;
using Ixsavio.Sdk.Features;
using SimulatedBluetooth;
using Xunit;

namespace Program.Tests.Sdk;

[Collection(SimulatedRadioCollection.Name)]
public class DuoTests
{
    /// <summary>
    /// Single-bin discrete Fourier transform: it correlates the samples with a complex exponential
    /// at the given frequency and scales the magnitude by 2/N. A sine of amplitude A over whole
    /// cycles therefore comes out as about A. For example, 2000·sin at 5 Hz over one second sums to
    /// a magnitude of about 1000·N, giving about 2000.
    /// </summary>
    private static double Amplitude(short[] samples, double frequency, int sampleRate)
    {
        var sum = Complex.Zero;
        for (var n = 0; n < samples.Length; n++)
        {
            sum += samples[n] * Complex.FromPolarCoordinates(1, -2 * Math.PI * frequency * n / sampleRate);
        }
        return 2 * sum.Magnitude / samples.Length;
    }

    [Fact]
    public async Task DuoEcg_MainsHumAtTheLineFrequencyIsFilteredOut()
    {
        const int rate = SimulatedStethoscope.EcgSampleRate;
        using var stethoscope = new SimulatedStethoscope(StethoscopeModel.Duo, 0x00A1B2C3D4EB);
        // Two seconds of a 5 Hz sine and a 50 Hz sine, each of amplitude 2000. The 50 Hz part is
        // the hum the filter must remove.
        stethoscope.Ecg = Enumerable.Range(0, 2 * rate)
            .Select(n => (short)(2000 * Math.Sin(2 * Math.PI * 5 * n / rate) + 2000 * Math.Sin(2 * Math.PI * 50 * n / rate)))
            .ToArray();
        SimulatedRadio.Default.Add(stethoscope.Peripheral);
        try
        {
            // FiftyHertz matches the 50 Hz component, so the manager filters at that frequency.
            using var manager = new IxsavioDeviceManager { LineFrequency = LineFrequency.FiftyHertz };
            var device = manager.CreateIxsavioDevice("00A1B2C3D4EB", IxsavioDeviceType.Duo);
            var ecg = new List<byte>();
            var enough = new TaskCompletionSource();
            device.DeviceDataReceived += (_, e) =>
            {
                lock (ecg)
                {
                    ecg.AddRange(e.Data.EcgData);
                    // ECG arrives as 16-bit samples of two bytes each, so this waits for 300
                    // samples to skip plus one second of samples.
                    if (ecg.Count >= 2 * (300 + rate))
                    {
                        enough.TrySetResult();
                    }
                }
            };
            await device.ConnectAsync();
            await device.StartStreamDataAsync();
            await enough.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // The stethoscope must report three channels while ECG is streaming.
            Assert.Equal(3, stethoscope.Channels);
            await device.StopStreamingDataAsync();

            short[] filtered;
            lock (ecg)
            {
                // The first 300 samples are left out. The one second kept holds whole cycles of
                // both 5 Hz and 50 Hz, so Amplitude measures each without leakage from the other.
                filtered = StreamingTests.Samples(ecg).Skip(300).Take(rate).ToArray();
            }
            // The 5 Hz wave must pass at 2000, give or take 400, while the 50 Hz hum must fall
            // from 2000 to under 100.
            Assert.InRange(Amplitude(filtered, 5, rate), 1600, 2400);
            Assert.InRange(Amplitude(filtered, 50, rate), 0, 100);
        }
        finally
        {
            SimulatedRadio.Default.Remove(stethoscope.Peripheral);
        }
    }

    [Fact]
    public async Task StartBleScan_ADuoInRange_IsAddedAsADuo()
    {
        using var stethoscope = new SimulatedStethoscope(StethoscopeModel.Duo, 0x00A1B2C3D4F6);
        SimulatedRadio.Default.Add(stethoscope.Peripheral);
        try
        {
            using var manager = new IxsavioDeviceManager();
            var added = new TaskCompletionSource<IIxsavioDevice>();
            manager.IxsavioDeviceAdded += (_, e) => added.TrySetResult(e.IxsavioDevice);

            manager.StartBleScan();

            var device = await added.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("Ixsavio Duo", device.Name);
            Assert.Equal(IxsavioDeviceType.Duo, device.DeviceType);
            manager.StopBleScan();
        }
        finally
        {
            SimulatedRadio.Default.Remove(stethoscope.Peripheral);
        }
    }
}
