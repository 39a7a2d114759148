/*
 * Declares a dual COM interface on ISDKData with the five methods shared by the data interfaces
 * here, at dispatch ids 21 to 25. It declares no properties of its own.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("D263EC4E-FD05-46A9-8B33-2E36EBBFF0F2")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IPatientData
        : ISDKData
    {
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Request([In, Optional
            , MarshalAs(UnmanagedType.Struct)] object pParamSet);
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKConfig Properties();
        /// <summary>
        /// id chooses the parameter set. The returned ISDKParams can be cast to a derived params
        /// interface through a QueryInterface, which throws InvalidCastException if the object
        /// lacks it.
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
    }
}
