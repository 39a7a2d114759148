/*
 * Tests recording streamed audio to a WAV file: a recording that runs its full length, and one cut
 * short by disposing the device. Both stream a one-second 250 Hz tone of amplitude 8000 at the
 * stethoscope's sample rate. Both write to a unique temp path, which the finally block deletes
 * after removing the peripheral.
 */
using System.Text;
using Ixsavio.Sdk;
using SimulatedBluetooth;
using Xunit;

namespace Program.Tests.Sdk;

[Collection(SimulatedRadioCollection.Name)]
public class RecordingTests
{
    [Fact]
    public async Task StartRecording_WritesAWavFileOfTheStreamedAudio()
    {
        // A GUID in the name gives each run its own file.
        var path = Path.Combine(Path.GetTempPath(), $"ixsavio-{Guid.NewGuid():N}.wav");
        using var stethoscope = new SimulatedStethoscope(StethoscopeModel.Core, 0x00A1B2C3D4EA);
        stethoscope.Audio = StreamingTests.Tone(250, 8000, SimulatedStethoscope.SampleRate, 1);
        SimulatedRadio.Default.Add(stethoscope.Peripheral);
        try
        {
            using var manager = new IxsavioDeviceManager();
            var device = manager.CreateIxsavioDevice("00A1B2C3D4EA", IxsavioDeviceType.Core);
            var progress = new List<double>();
            device.RecordingProgress += (_, e) => { lock (progress) { progress.Add(e.Progress); } };
            var completed = new TaskCompletionSource();
            device.RecordingCompleted += (_, _) => completed.TrySetResult();
            await device.ConnectAsync();
            await device.StartStreamDataAsync();

            // StartRecording must return true and set the Recording flag. With a length of 1, the
            // file below holds 8000 data bytes, which at 16-bit mono and 4000 samples per second
            // is one second.
            Assert.True(device.StartRecording(path, 1));
            Assert.True(device.State.HasFlag(DeviceState.Recording));
            await completed.Task.WaitAsync(TimeSpan.FromSeconds(5));
            await device.StopStreamingDataAsync();

            Assert.False(device.State.HasFlag(DeviceState.Recording));
            lock (progress)
            {
                // Progress is raised many times during one recording and ends between 98 and 100,
                // so it counts in percent.
                Assert.True(progress.Count > 10);
                Assert.InRange(progress[^1], 98, 100);
            }
            var wav = File.ReadAllBytes(path);
            // A 44-byte header followed by 8000 data bytes: 4000 samples of two bytes each.
            Assert.Equal(44 + 8000, wav.Length);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
            // The RIFF size counts everything after its own field: a file of 8044 bytes minus 8
            // gives 36 + 8000.
            Assert.Equal(36 + 8000, BitConverter.ToInt32(wav, 4));
            Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(wav, 8, 8));
            // Offset 20 holds format 1 (PCM) and offset 22 one channel. Offset 24 holds the 4000
            // Hz sample rate and offset 28 the byte rate, 4000 × 1 × 2 = 8000. Offset 34 holds 16
            // bits per sample.
            Assert.Equal(1, BitConverter.ToInt16(wav, 20));
            Assert.Equal(1, BitConverter.ToInt16(wav, 22));
            Assert.Equal(4000, BitConverter.ToInt32(wav, 24));
            Assert.Equal(8000, BitConverter.ToInt32(wav, 28));
            Assert.Equal(16, BitConverter.ToInt16(wav, 34));
            Assert.Equal("data", Encoding.ASCII.GetString(wav, 36, 4));
            Assert.Equal(8000, BitConverter.ToInt32(wav, 40));
            // The tone must come through the file at 250 Hz, within 5 Hz, with the first 800
            // samples left out before zero crossings are counted.
            var samples = StreamingTests.Samples(wav.Skip(44).ToArray());
            Assert.InRange(StreamingTests.Frequency(samples.Skip(800).ToArray(), 4000), 245, 255);
        }
        finally
        {
            SimulatedRadio.Default.Remove(stethoscope.Peripheral);
            File.Delete(path);
        }
    }

    [Fact]
    public async Task Dispose_WhileRecording_ClosesTheWavFileWithWhatWasRecorded()
    {
        var path = Path.Combine(Path.GetTempPath(), $"ixsavio-{Guid.NewGuid():N}.wav");
        using var stethoscope = new SimulatedStethoscope(StethoscopeModel.Core, 0x00A1B2C3D4F5);
        stethoscope.Audio = StreamingTests.Tone(250, 8000, SimulatedStethoscope.SampleRate, 1);
        SimulatedRadio.Default.Add(stethoscope.Peripheral);
        try
        {
            using var manager = new IxsavioDeviceManager();
            var device = manager.CreateIxsavioDevice("00A1B2C3D4F5", IxsavioDeviceType.Core);
            var progress = new TaskCompletionSource();
            // Ten percent of a ten-second recording is about one second of audio, roughly 8000
            // bytes.
            device.RecordingProgress += (_, e) => { if (e.Progress >= 10) { progress.TrySetResult(); } };
            await device.ConnectAsync();
            await device.StartStreamDataAsync();
            Assert.True(device.StartRecording(path, 10));
            await progress.Task.WaitAsync(TimeSpan.FromSeconds(5));

            // Disposing the device mid-recording must still close the file with header sizes that
            // match what was written.
            device.Dispose();

            var wav = File.ReadAllBytes(path);
            // More than 7000 data bytes after ten percent shows the recorded audio was kept.
            Assert.True(wav.Length > 44 + 7000);
            // RIFF size must be the file length minus 8, and the data size the length minus the
            // 44-byte header.
            Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
            Assert.Equal(wav.Length - 44, BitConverter.ToInt32(wav, 40));
        }
        finally
        {
            SimulatedRadio.Default.Remove(stethoscope.Peripheral);
            File.Delete(path);
        }
    }
}
