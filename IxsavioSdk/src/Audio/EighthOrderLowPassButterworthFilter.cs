/*
 * Passes each sample through four second-order low-pass sections in series, all built with the
 * same sample frequency and cutoff, to form an eighth-order filter. Each section's output is the
 * next section's input, so samples must be fed in stream order. Reset is passed on to all four
 * sections.
 */
namespace Ixsavio.Sdk.Audio
{

    /// <summary>
    /// Cascade several 2nd-order sections.
    /// </summary>
    class EighthOrderLowPassButterworthFilter
    {
        private readonly SecondOrderLowPassButtersworthFilter[] cascadeFilters = new SecondOrderLowPassButtersworthFilter[4];

        public EighthOrderLowPassButterworthFilter(float sampleFrequency, float frequency)
        {
            for (int i = 0; i < 4; i++)
            {

                cascadeFilters[i] = new SecondOrderLowPassButtersworthFilter(sampleFrequency, frequency);

            }
        }

        public void Reset()
        {
            foreach (SecondOrderLowPassButtersworthFilter filter in cascadeFilters)
            {

                filter.Reset();

            }
        }

        public float FilterSample(float sample)
        {

            foreach (SecondOrderLowPassButtersworthFilter filter in cascadeFilters)
            {

                // The sample variable is overwritten at each stage, so the value returned is the
                // output of the last section.
                sample = filter.FilterSample(sample);

            }

            return sample;
        }
    }
}
