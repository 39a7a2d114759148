/*
 * Band-limits samples by running them through the eighth-order low-pass with cutoff 800 and then
 * the high-pass with cutoff 30, both built for the sample frequency given to the constructor. When
 * Enabled is false, a sample is returned unchanged and neither filter is stepped.
 */
namespace Ixsavio.Sdk.Audio
{
    class Filter
    {
        private readonly EighthOrderHighPassButterworthFilter highPassFilter;
        private readonly EighthOrderLowPassButterworthFilter lowPassFilter;

        private bool enabled = true;

        public Filter(float sampleFrequency)
        {
            highPassFilter = new EighthOrderHighPassButterworthFilter(sampleFrequency, 30f);
            lowPassFilter = new EighthOrderLowPassButterworthFilter(sampleFrequency, 800f);
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }

        public void ResetFilters()
        {
            highPassFilter.Reset();
            lowPassFilter.Reset();
        }

        public float FilterSample(float sample)
        {
            // While disabled, neither cascade sees any samples, so their state stays as it was
            // before disabling.
            if (Enabled)
            {
                sample = lowPassFilter.FilterSample(sample);
                sample = highPassFilter.FilterSample(sample);
            }
            return sample;
        }
    }
}
