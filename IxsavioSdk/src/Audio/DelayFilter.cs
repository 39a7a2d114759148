/*
 * Delays a stream by the frame size. The first frameSize calls return default(T), and each later
 * call returns the sample that was passed in frameSize calls earlier.
 */
namespace Ixsavio.Sdk.Audio
{
    class DelayFilter<T>
    {
        private readonly CircularBuffer<T> buffer;
        private int sampleCount;

        public DelayFilter(int frameSize)
        {
            buffer = new CircularBuffer<T>(frameSize);
        }

        public T FilterSample(T sample)
        {
            T val = default(T);
            sampleCount++;
            if (sampleCount > buffer.Capacity && buffer.Count > 0)
            {
                val = buffer.Read();
            }
            buffer.Add(sample);
            return val;
        }

        public void Reset()
        {
            // After a reset, default values are returned again until the buffer has refilled.
            sampleCount = 0;
            buffer.Clear();
        }
    }
}
