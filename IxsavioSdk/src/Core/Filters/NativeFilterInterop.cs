/*
 * P/Invoke declarations for the native filter library, all using the cdecl calling convention.
 * Create returns a safe handle so the native pointer is owned from the start. Delete takes a raw
 * IntPtr because it is called from inside the handle's own release.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Ixsavio.Sdk.Core.Filters
{
    /// <summary>
    /// Skips the runtime security stack walk on each native call, which lowers the cost of
    /// per-sample Filter calls.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    class NativeFilterInterop
    {
        [DllImport("Ixsavio.Sdk.NativeFilters.dll", EntryPoint = "native_filter_create", CallingConvention = CallingConvention.Cdecl)]
        internal static extern NativeFilterSafeHandle Create();

        [DllImport("Ixsavio.Sdk.NativeFilters.dll", EntryPoint = "native_filter_delete", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Delete(System.IntPtr filter);

        [DllImport("Ixsavio.Sdk.NativeFilters.dll", EntryPoint = "native_filter_filter", CallingConvention = CallingConvention.Cdecl)]
        internal static extern double Filter(NativeFilterSafeHandle filter, double data);

        [DllImport("Ixsavio.Sdk.NativeFilters.dll", EntryPoint = "native_filter_reset", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Reset(NativeFilterSafeHandle filter);

        /// <summary>
        /// [In] marshals the arrays in one direction only, so native changes are not copied back to
        /// them.
        /// </summary>
        [DllImport("Ixsavio.Sdk.NativeFilters.dll", EntryPoint = "native_filter_set_coeff", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void SetCoefficients(NativeFilterSafeHandle filter, [In] double[] b, int bLength, [In] double[] a, int aLength);
    }
}
