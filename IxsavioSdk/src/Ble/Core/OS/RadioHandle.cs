/*
 * Wraps a native radio handle where zero or -1 is invalid, and releasing it closes it through
 * CloseHandle.
 */
using Microsoft.Win32.SafeHandles;
using System;

namespace Ixsavio.Sdk.Ble.Core.OS
{
    internal class RadioHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        internal RadioHandle(bool ownsHandle) : base(ownsHandle)
        { }

        /// <summary>
        /// Takes ownership, so the adopted handle is closed when released.
        /// </summary>
        internal RadioHandle(IntPtr preexistingHandle) : base(true)
        { base.SetHandle(preexistingHandle); }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }
}
