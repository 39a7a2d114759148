/*
 * Gives managed code access to a native filter through its safe handle: each sample goes to native
 * code, and the filter state stays on the native side between calls. Disposing closes the handle,
 * and that close frees the native filter.
 */
using System;
using System.Collections.Generic;

namespace Ixsavio.Sdk.Core.Filters
{
    /// <summary>
    /// managed wrapper around NativeFilter instance
    /// </summary>
    class NativeFilter : INativeFilter
    {
        NativeFilterSafeHandle _filter;
        bool _disposed;

        public NativeFilter(NativeFilterSafeHandle nativeFilter)
        {
            // A null handle is rejected at once rather than failing later in a native call.
            _filter = nativeFilter ?? throw new ArgumentNullException(nameof(nativeFilter));
        }

        public double Filter(double data)
        {
            return NativeFilterInterop.Filter(_filter, data);
        }

        public void Reset()
        {
            NativeFilterInterop.Reset(_filter);
        }

        /// <summary>
        /// Neither list may be null. Each list is copied to an array and its count is passed along,
        /// because native code cannot read a managed array's length.
        /// </summary>
        public void SetCoefficients(List<double> b, List<double> a)
        {
            NativeFilterInterop.SetCoefficients(_filter, b.ToArray(), b.Count, a.ToArray(), a.Count);
        }

        protected virtual void Dispose(bool fDisposing)
        {
            if (_disposed)
            {
                return;
            }

            if (fDisposing)
            {
                // Closing the safe handle triggers ReleaseHandle, which frees the native filter.
                _filter.Close();
                _filter.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
