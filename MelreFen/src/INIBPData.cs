/*
 * Declares the NIBP data interface. Request comes first, and Status, Systolic, Diastolic, HR and
 * MAP are read after it. Properties, GetParams and Execute reach the related config, parameter
 * sets and commands, and GetErrorData returns error details. Every member is InternalCall and goes
 * to the COM object through its vtable slot, so the declaration order must not change.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("42511108-2F1B-48A4-ABAC-18A725F2F7FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface INIBPData
        : ISDKData
    {
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Request([In, Optional
            , MarshalAs(UnmanagedType.Struct)] object pParamSet);
        /// <summary>
        /// Returns ISDKConfig. To reach Read and Execute of a derived config such as INIBPConfig,
        /// cast the result. The cast is a QueryInterface that throws InvalidCastException if
        /// unsupported.
        /// </summary>
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKConfig Properties();
        /// <summary>
        /// id picks which parameter set is returned. The result is a bare ISDKParams, so a derived
        /// interface such as IModuleIndexerParams needs a cast.
        /// </summary>
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKParams GetParams([In] WASDKParamSetID id);
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID
            ,[In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([In, Optional
            , MarshalAs(UnmanagedType.Struct)] object pParams);
        /// <summary>
        /// The reading latched by the last Request: its status, then pressures in the display unit
        /// and the pulse rate. The properties number from DispId 1, apart from the methods above.
        /// </summary>
        [DispId(1)]
        DataStatus Status
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// A plain int with no per-value status bits, unlike the INumeric values in
        /// INIBPNumericData.
        /// </summary>
        [DispId(2)]
        int Systolic
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(3)]
        int Diastolic
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(4)]
        int HR
        {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// MAP comes after HR here, at dispatch id 5, while INIBPNumericData puts MAP before PR.
        /// Match these members by name or id, never by position.
        /// </summary>
        [DispId(5)]
        int MAP
        {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
