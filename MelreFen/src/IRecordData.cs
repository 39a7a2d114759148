/*
 * Declares a dual COM interface on ISDKData with Request, Properties, GetParams, Execute and
 * GetErrorData at dispatch ids 21 to 25. It adds no properties of its own.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("5E3B06AD-E432-469F-A2DA-8BFDC2FE5014")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IRecordData
        : ISDKData
    {
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Request([In, Optional
            , MarshalAs(UnmanagedType.Struct)] object pParamSet);
        /// <summary>
        /// Returns ISDKConfig. To reach Read and Execute of a derived config such as IRecordConfig,
        /// cast the result, which goes through QueryInterface and throws InvalidCastException if
        /// unsupported.
        /// </summary>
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
        void Execute([In] WASDKCommandID commandID
            ,[In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        /// <summary>
        /// Optional VARIANT argument, so C# callers may leave it out. The error details come back
        /// as a WAErrorData interface pointer.
        /// </summary>
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([In, Optional
            , MarshalAs(UnmanagedType.Struct)] object pParams);
    }
}
