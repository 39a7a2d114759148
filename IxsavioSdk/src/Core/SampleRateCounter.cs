using System.Diagnostics;

namespace Ixsavio.Sdk.Core
{
    /// <summary>
    /// Counts the packets received and measures their rate over windows of one second.
    /// </summary>
    internal class SampleRateCounter
    {
        private readonly long _windowTicks;
        private readonly Stopwatch _window;
        private ulong _totalSamples;
        private ulong _windowSamples;
        private ushort _samplesPerSecond;

        /// <param name="sampleRate">The device's audio sample rate; the window is one second long.</param>
        internal SampleRateCounter(int sampleRate)
        {
            _windowTicks = Stopwatch.Frequency;
            _window = new Stopwatch();
        }

        /// <summary>
        /// Count of packets since the last Reset.
        /// </summary>
        internal ulong TotalSamples => _totalSamples;

        /// <summary>
        /// Packets per second measured over the last completed window.
        /// </summary>
        internal ushort SamplesPerSecond => _samplesPerSecond;

        internal void Increment()
        {
            if (!_window.IsRunning)
            {
                _window.Start();
            }

            _totalSamples++;
            _windowSamples++;
        }

        /// <summary>
        /// True once a window of a second has passed since the last time this returned true; the
        /// rate of that window is then stored and a new window begins.
        /// </summary>
        internal bool ThresholdReached()
        {
            var elapsed = _window.ElapsedTicks;
            if (elapsed < _windowTicks)
            {
                return false;
            }

            var rate = _windowSamples * (double)Stopwatch.Frequency / elapsed;
            _samplesPerSecond = rate > ushort.MaxValue ? ushort.MaxValue : (ushort)(rate + 0.5);
            _windowSamples = 0;
            _window.Restart();
            return true;
        }

        internal void Reset()
        {
            _totalSamples = 0;
            _windowSamples = 0;
            _samplesPerSecond = 0;
            _window.Reset();
        }
    }
}
