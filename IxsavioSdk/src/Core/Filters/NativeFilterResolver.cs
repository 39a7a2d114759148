/*
 * Creates native filters through the interop layer. Any failure, such as the native library
 * failing to load, is logged as Fatal and then rethrown.
 */
using Serilog;
using System;

namespace Ixsavio.Sdk.Core.Filters
{
    class NativeFilterResolver : INativeFilterFactory
    {
        public INativeFilter CreateFilter()
        {
            try
            {
                var handle = NativeFilterInterop.Create();
                return new NativeFilter(handle);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Failed to create native filter...");
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
