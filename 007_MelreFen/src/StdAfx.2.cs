using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    /// <summary>
    /// TypeLibType 4096 and InterfaceType 2 mark this as a dispatch-only event source; calls arrive
    /// through IDispatch by DispId.
    /// </summary>
    [ComImport]
    [TypeLibType((short) 4096)]
    [Guid("AE591D1A-76A2-41A1-B0EA-D53CADC1C936")]
    [InterfaceType((short) 2)]
    public interface _IDevicesEvents
    {
        /// <summary>
        /// DispIds must match the component's type library; swapping 1 and 2 would route arrivals
        /// to the removal handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void DeviceArrival([MarshalAs(UnmanagedType.BStr)] string bszDeviceID, [MarshalAs(UnmanagedType.Interface)] WADeviceData pDevice);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void DeviceRemoval([MarshalAs(UnmanagedType.BStr)] string bszDeviceID);
    }

    /// <summary>
    /// Not exposed to COM; managed code subscribes through this delegate.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IDevicesEvents_DeviceArrivalEventHandler([MarshalAs(UnmanagedType.BStr)] string bszDeviceID, [MarshalAs(UnmanagedType.Interface)] WADeviceData pDevice);

    [ComVisible(false)]
    public delegate void _IDevicesEvents_DeviceRemovalEventHandler([MarshalAs(UnmanagedType.BStr)] string bszDeviceID);
}
