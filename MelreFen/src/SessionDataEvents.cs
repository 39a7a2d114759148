using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace MelreFen
{
    /// <summary>
    /// Dispatch-only event interface; the component fires DataArrival by DispId 1, so the id must
    /// stay fixed.
    /// </summary>
    [ComImport]
    [Guid("620A5692-7B58-4D3C-9531-B09AEC4622F2")]
    [TypeLibType(4096)]
    [InterfaceType(2)]
    public interface _ISessionDataEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void DataArrival([MarshalAs(UnmanagedType.Interface)] WASessionData pData);
    }

    /// <summary>
    /// Handlers receive the session data object as an interface reference from the component.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ISessionDataEvents_DataArrivalEventHandler([MarshalAs(UnmanagedType.Interface)] WASessionData pData);

    /// <summary>
    /// Managed view of the _ISessionDataEvents source: += and -= on a session data object attach handlers to
    /// the server's connection point through the event provider.
    /// </summary>
    [ComEventInterface(typeof(_ISessionDataEvents), typeof(_ISessionDataEvents_EventProvider))]
    [TypeLibType(16)]
    [ComVisible(false)]
    public interface _ISessionDataEvents_Event
    {
        event _ISessionDataEvents_DataArrivalEventHandler DataArrival;
    }

    /// <summary>
    /// The runtime makes one for a COM object when a handler is first added; each event is bound
    /// to its DispId on _ISessionDataEvents, so the server's calls reach the handlers.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal sealed class _ISessionDataEvents_EventProvider : _ISessionDataEvents_Event
    {
        public _ISessionDataEvents_EventProvider(object source)
        {
            m_source = source;
        }

        public event _ISessionDataEvents_DataArrivalEventHandler DataArrival
        {
            add { ComEventsHelper.Combine(m_source, typeof(_ISessionDataEvents).GUID, 1, value); }
            remove { ComEventsHelper.Remove(m_source, typeof(_ISessionDataEvents).GUID, 1, value); }
        }

        private readonly object m_source;
    }
}
