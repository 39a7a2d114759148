namespace Ixsavio.Sdk.IO
{
    /// <summary>
    /// Format of a mono WAV recording and how many bytes of samples it holds at most.
    /// </summary>
    public class WavFileSettings
    {
        public WavFileSettings(ushort audioFormatTag, int sampleRate, ushort bitsPerSample, int secondsToRecord)
        {
            AudioFormatTag = audioFormatTag;
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            // For example 10 s of 16-bit samples at 4000 per second gives 80,000 bytes.
            MaxBytesToRecord = secondsToRecord * sampleRate * BlockAlign;
        }

        /// <summary>
        /// 1 is PCM.
        /// </summary>
        public ushort AudioFormatTag { get; }

        public ushort Channels => 1;

        public int SampleRate { get; }

        public ushort BitsPerSample { get; }

        public ushort BlockAlign => (ushort)(Channels * BitsPerSample / 8);

        public int AverageBytesPerSecond => SampleRate * BlockAlign;

        public int MaxBytesToRecord { get; }
    }
}
