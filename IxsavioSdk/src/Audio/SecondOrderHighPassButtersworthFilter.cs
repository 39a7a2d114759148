using System;

namespace Ixsavio.Sdk.Audio {
    /// <summary>
    /// 2nd order high pass Butterworth filter using Robert Bristow-Johnson's cookbook
    /// as in http://www.musicdsp.org/files/Audio-EQ-Cookbook.txt
    /// </summary>
    internal class SecondOrderHighPassButtersworthFilter {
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
        /// queality factor of the filter. 1/Sqrt(2).
        /// </summary>
        private readonly float q = (float)((Math.Sqrt(2.0))/2);

        /// <summary>
        /// constructor of the high pass filter.
        /// </summary>
        /// <param name="inputSamplingRate">input sampling rate.</param>
        /// <param name="inputFrequency">input frequency.</param>
        public SecondOrderHighPassButtersworthFilter(float inputSamplingRate, float inputFrequency) {
            // Negative rate or cutoff, or a cutoff above half the rate, leaves the filter
            // uninitialized, so every sample passes through unchanged.
            if (inputSamplingRate < 0 || inputFrequency < 0 || inputFrequency > inputSamplingRate /2) {
                this.isInitialized = false;
                return;
            } else {
                this.isInitialized = true;
            }

            // Normalized angular cutoff. For example, 12000 at a rate of 48000 gives w = pi/2,
            // cosw = 0, a1 = 0, b1 = -1 and b0 = b2 = 0.5.
            float w = (float)(2 * Math.PI) * (inputFrequency / inputSamplingRate);

            float cosw = (float)Math.Cos(w);
            // 0.5f / q equals 1/Sqrt(2) because q is Sqrt(2)/2.
            float alphaQ = (float)Math.Sin(w) * (float)Math.Sinh(0.5f / q);

            float inverseA0 = 1 + alphaQ;

            // The feedback terms are stored with their signs flipped, so FilterSample adds them
            // instead of subtracting.
            this.a1 = 2 * cosw;
            this.a2 = alphaQ - 1;
            this.b1 = -1 - cosw;
            this.b0 = -0.5f * this.b1;
            this.b2 = this.b0;
            // This gain divides every coefficient by 1 + alphaQ, which normalizes the leading
            // feedback term to 1.
            this.gain = 1 / inverseA0;
        }

        /// <summary>
        /// Filter one single sample.
        /// </summary>
        /// <param name="inputSample">input sample.</param>
        /// <returns>output sample.</returns>
        public float FilterSample(float inputSample) {
            if (!this.isInitialized) {
                return inputSample;
            }
            // w is the internal state: the input plus the scaled feedback from the two previous
            // state values.
            float w = inputSample + (this.gain * this.a1 * this.xn1) + (this.gain * this.a2 * this.xn2);
            float y = (w * this.b0 * this.gain) + (this.gain * this.b1 * this.xn1) + (this.gain * this.b2 * this.xn2);
            // Shift xn2 before overwriting xn1, or the older state value is lost.
            this.xn2 = this.xn1;
            this.xn1 = w;
            return y;
        }

        /// <summary>
        /// reset the filter buffers.
        /// </summary>
        public void Reset() {
            // Clearing both state values makes the next output depend only on the samples that
            // follow.
            this.xn1 = 0;
            this.xn2 = 0;
        }
    }
    
}
