/*
 * Safe handle that owns one native filter pointer and frees it through Delete when released. Zero
 * and -1 count as invalid, so ReleaseHandle is never called for those values.
 */
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace Ixsavio.Sdk.Core.Filters
{
    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    class NativeFilterSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// The private constructor is used by the interop marshaller when Create returns. Passing
        /// true means this handle owns the pointer and releases it.
        /// </summary>
        private NativeFilterSafeHandle() : base(true)
        { }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            // Returning true reports success. A false return would signal a release failure.
            NativeFilterInterop.Delete(handle);
            return true;
        }
    }
}
