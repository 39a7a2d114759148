/*
 * Declares the dual COM interface for a module's data object. A client calls Request with an
 * optional parameter set and then reads Description and Version. Properties, GetParams, Execute
 * and GetErrorData reach its configuration, parameter sets, commands and error details. Every
 * member is InternalCall, so the runtime forwards each call to the COM object. Declaration order
 * fixes the vtable slots, so members must not be reordered or inserted.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("D6CD438A-8863-4E52-BAE2-06437E56822B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable
        | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IModuleData
        : ISDKData
    {
        /// <summary>
        /// Methods take dispatch ids 21 to 25 and properties start at 1, and late-bound callers
        /// depend on these numbers. pParamSet crosses as a VARIANT, and because it is Optional, C#
        /// callers may leave it out.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Request
            ([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        /// <summary>
        /// Returns a bare ISDKConfig pointer. Casting it to a derived config interface makes the
        /// runtime call QueryInterface, which throws InvalidCastException if the object lacks that
        /// interface.
        /// </summary>
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKConfig Properties();
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKParams GetParams
            (
                [In]
                 WASDKParamSetID id
            );
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute
            (
                [In]
                 WASDKCommandID commandID
                ,[In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams
            );
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData
            ([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        /// <summary>
        /// Name and version of the module picked by the species parameter of the last Request.
        /// </summary>
        [DispId(1)]
        string Description
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        /// <summary>
        /// Returned as a BSTR and converted to a .NET string.
        /// </summary>
        [DispId(2)]
        string Version
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
