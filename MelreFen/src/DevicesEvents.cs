using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace MelreFen
{
    /// <summary>
    /// TypeLibType 4096 and InterfaceType 2 mark this as a dispatch-only event source; calls arrive
    /// through IDispatch by DispId.
    /// </summary>
    [ComImport]
    [TypeLibType(4096)]
    [Guid("AE591D1A-76A2-41A1-B0EA-D53CADC1C936")]
    [InterfaceType(2)]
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

    /// <summary>
    /// Managed view of the _IDevicesEvents source: += and -= on a device collection attach handlers to
    /// the server's connection point through the event provider.
    /// </summary>
    [ComEventInterface(typeof(_IDevicesEvents), typeof(_IDevicesEvents_EventProvider))]
    [TypeLibType(16)]
    [ComVisible(false)]
    public interface _IDevicesEvents_Event
    {
        event _IDevicesEvents_DeviceArrivalEventHandler DeviceArrival;
        event _IDevicesEvents_DeviceRemovalEventHandler DeviceRemoval;
    }

    /// <summary>
    /// The runtime makes one for a COM object when a handler is first added; each event is bound
    /// to its DispId on _IDevicesEvents, so the server's calls reach the handlers.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal sealed class _IDevicesEvents_EventProvider : _IDevicesEvents_Event
    {
        public _IDevicesEvents_EventProvider(object source)
        {
            m_source = source;
        }

        public event _IDevicesEvents_DeviceArrivalEventHandler DeviceArrival
        {
            add { ComEventsHelper.Combine(m_source, typeof(_IDevicesEvents).GUID, 1, value); }
            remove { ComEventsHelper.Remove(m_source, typeof(_IDevicesEvents).GUID, 1, value); }
        }

        public event _IDevicesEvents_DeviceRemovalEventHandler DeviceRemoval
        {
            add { ComEventsHelper.Combine(m_source, typeof(_IDevicesEvents).GUID, 2, value); }
            remove { ComEventsHelper.Remove(m_source, typeof(_IDevicesEvents).GUID, 2, value); }
        }

        private readonly object m_source;
    }
}
