using System;
using System.Collections.Generic;

namespace Ixsavio.Sdk.Core.Filters
{
    /// <summary>
    /// A direct-form IIR filter of the native filter library.
    /// </summary>
    public interface INativeFilter : IDisposable
    {
        /// <summary>
        /// Filters one sample, using the state left by the samples before it.
        /// </summary>
        double Filter(double data);

        /// <summary>
        /// Clears the filter's state; the coefficients stay.
        /// </summary>
        void Reset();

        /// <summary>
        /// Sets the feed-forward coefficients b and the feedback coefficients a (a[0] normalises).
        /// </summary>
        void SetCoefficients(List<double> b, List<double> a);
    }
}
