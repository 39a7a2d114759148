using System.Collections.Generic;
using System.Linq;

namespace Ixsavio.Sdk.Ecg
{
    /// <summary>
    /// Coefficients of the Duo's ECG filters, for its ECG rate of 500 samples per second. Each
    /// CoeffA list holds the feed-forward (numerator) coefficients and each CoeffB list the feedback
    /// (denominator) ones, b0..bN and a0..aN, the order Filter hands them to SetCoefficients.
    /// </summary>
    internal static class FilterParameters
    {
        /// <summary>
        /// ECG samples per second of the Duo.
        /// </summary>
        internal const int SampleRate = 500;

        /// <summary>
        /// Baseline wander removal and smoothing in one: a Butterworth band-pass of 0.5 to 40 Hz,
        /// second order at each edge (fourth order in all).
        /// </summary>
        internal static readonly List<double> BaseLineWanderAndSmoothingFilterCoeffA = new List<double>
        {
            0.04514067, 0.0, -0.09028134, 0.0, 0.04514067
        };

        internal static readonly List<double> BaseLineWanderAndSmoothingFilterCoeffB = new List<double>
        {
            1.0, -3.31025739, 4.11831107, -2.30421103, 0.49616466
        };

        /// <summary>
        /// Samples fed through the band-pass after a reset to settle it on the device's zero
        /// baseline; their output is discarded.
        /// </summary>
        internal static readonly List<double> BaseLineWanderAndSmoothingFilterValues = Enumerable.Repeat(0.0, SampleRate / 10).ToList();

        /// <summary>
        /// Second-order notch at 50 Hz, quality factor 30.
        /// </summary>
        internal static readonly List<double> FiftyHertzCoeffA = new List<double> { 0.98963618, -1.60126497, 0.98963618 };

        internal static readonly List<double> FiftyHertzCoeffB = new List<double> { 1.0, -1.60126497, 0.97927235 };

        /// <summary>
        /// Second-order notch at 60 Hz, quality factor 30.
        /// </summary>
        internal static readonly List<double> SixtyHertzCoeffA = new List<double> { 0.98758894, -1.43984271, 0.98758894 };

        internal static readonly List<double> SixtyHertzCoeffB = new List<double> { 1.0, -1.43984271, 0.97517788 };
    }
}
