using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    /// <summary>
    /// Dispatch-only event interface; the component fires DataArrival by DispId 1, so the id must
    /// stay fixed.
    /// </summary>
    [ComImport]
    [Guid("620A5692-7B58-4D3C-9531-B09AEC4622F2")]
    [TypeLibType((short) 4096)]
    [InterfaceType((short) 2)]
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
}
