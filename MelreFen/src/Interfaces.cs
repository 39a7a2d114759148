/*
 * Declares dual COM interfaces for the component's configuration and data objects. Each one
 * extends ISDKConfig or ISDKData but declares its own slots again, starting at dispatch id 21. The
 * declaration order sets the vtable order the server expects, so members must not be reordered,
 * inserted or removed. A data object is used by calling Request. Properties returns its
 * configuration and GetParams returns a parameter set. After a failed Request, GetErrorData
 * returns the error details as WAErrorData.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    /// <summary>
    /// Body-mass-index configuration; Read and Execute repeat the ISDKConfig slots.
    /// </summary>
    [ComImport]
    [Guid("5178897C-B3C7-469C-A4C6-3E79399DB682")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IBMIConfig : ISDKConfig
    {
        /// <summary>
        /// Callers may omit pParamSet. C# then passes Type.Missing, which is sent to the server as
        /// a missing VARIANT argument.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        /// <summary>
        /// Comes after Read in the vtable; its command id type is declared outside this list.
        /// </summary>
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }

    /// <summary>
    /// Body-mass-index reading; the ISDKData members are repeated to keep the vtable in order.
    /// </summary>
    [ComImport]
    [Guid("76F04538-7AEF-47BC-9CD6-2A92C5E8AF14")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IBMIData : ISDKData
    {
        /// <summary>
        /// Asks the device for a new reading; the outcome is read afterwards as a DataStatus value.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        /// <summary>
        /// Returns the general ISDKConfig. A cast to IBMIConfig asks the object for that interface
        /// through COM and throws InvalidCastException if the object does not support it.
        /// </summary>
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKConfig Properties();
        /// <summary>
        /// The returned parameter set depends on the id passed in; the object is marshalled as an
        /// interface pointer.
        /// </summary>
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKParams GetParams([In] WASDKParamSetID id);
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        /// <summary>
        /// Returns the error details as WAErrorData, which is the only way to get one, since it has
        /// no creatable class.
        /// </summary>
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }

    /// <summary>
    /// Battery reading of a device, laid out like the other data interfaces.
    /// </summary>
    [ComImport]
    [Guid("487A7CED-2337-4B15-A469-01C40FA7C104")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IBatteryData : ISDKData
    {
        /// <summary>
        /// Same order and dispatch ids 21 to 25 as IBMIData, so code written for one data interface
        /// maps onto the other member by member.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKConfig Properties();
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKParams GetParams([In] WASDKParamSetID id);
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }

    /// <summary>
    /// Clinician configuration; Read and Execute repeat the ISDKConfig slots.
    /// </summary>
    [ComImport]
    [Guid("1A1760BB-5BD2-4D72-AE87-19C69ABC5781")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IClinicianConfig : ISDKConfig
    {
        /// <summary>
        /// Same two slots and ids as IBMIConfig; the configuration interfaces differ only in GUID.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }

    /// <summary>
    /// Second interface of a device object; it declares no members here.
    /// </summary>
    [ComImport]
    [Guid("432F1383-9B95-4127-BCEB-93383F716AD3")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IRendezvous
    {
    }
}
