using System;

namespace Ixsavio.Sdk.Audio {
    /// <summary>
    /// 2nd order low pass Butterworth filter using Robert Bristow-Johnson's cookbook
    /// as in http://www.musicdsp.org/files/Audio-EQ-Cookbook.txt
    /// </summary>
    internal class SecondOrderLowPassButtersworthFilter {
        /// <summary>
        /// Data of the coefficients.
        /// </summary>
        private readonly float gain;
        private readonly float a1;
        private readonly float a2;
        private readonly float b0;
        private readonly float b1;
        private readonly float b2;

        /// <summary>
        /// buffers
        /// </summary>
        private float xn1;
        private float xn2;

        /// <summary>
        /// flag to tell whether the filter is initialized.
        /// </summary>
        private readonly bool isInitialized;

        /// <summary>
        /// constructor of the low pass filter.
        /// </summary>
        /// <param name="inputSamplingRate">input sampling rate.</param>
        /// <param name="inputFrequency">input frequency.</param>
        public SecondOrderLowPassButtersworthFilter(float inputSamplingRate, float inputFrequency) {
            // Negative rate or cutoff, or a cutoff above half the rate, leaves the filter
            // uninitialized, so samples pass through unchanged.
            if (inputSamplingRate < 0 || inputFrequency < 0 || inputFrequency > inputSamplingRate / 2) {
                this.isInitialized = false;
                return;
            } else {
                this.isInitialized = true;
            }

            float w = (float)(2 * Math.PI) * (inputFrequency / inputSamplingRate);

            float cosw = (float)Math.Cos(w);
            float alphaQ = (float)Math.Sin(w) * (float)Math.Sinh(0.7071135640144348);

            float inverseA0 = 1 + alphaQ;

            // The feedback terms are stored negated, so FilterSample adds them. At a cutoff of a
            // quarter of the rate, cosw = 0, so a1 = 0 and b1 = 1.
            this.a1 = 2 * cosw;
            this.a2 = alphaQ - 1;
            this.b1 = 1 - cosw;
            // b0 and b2 are each half of b1, which sets unit gain at zero frequency.
            this.b0 = 0.5f*this.b1;
            this.b2 = this.b0;
            // This gain scales every coefficient by 1 / (1 + alphaQ).
            this.gain = (1 / inverseA0);
        }

        /// <summary>
        /// Filter one single sample.
        /// </summary>
        /// <param name="sampleValue">input sample.</param>
        /// <returns>output sample.</returns>
        public float FilterSample(float sampleValue) {
            if (!this.isInitialized) {
                return sampleValue;
            }
            // w is the internal state, built from the input and the feedback from the two previous
            // state values.
            float w = sampleValue + (this.gain * this.a1 * this.xn1) + (this.gain * this.a2 * this.xn2);
            float y = (w * this.b0 * this.gain) + (this.gain * this.b1 * this.xn1) + (this.gain * this.b2 * this.xn2);
            // xn2 must take the old xn1 before xn1 is overwritten with w.
            this.xn2 = this.xn1;
            this.xn1 = w;
            return y;
        }

        /// <summary>
        /// reset the filter buffers.
        /// </summary>
        public void Reset() {
            this.xn1 = 0;
            this.xn2 = 0;
        }
    }
}
