/*
 * Declares a config interface on ISDKConfig: Read takes an optional parameter set, and Execute
 * runs a WASDKCommandID command with optional VARIANT parameters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("AD6DB71F-9B84-414E-A882-8E37E951CFDD")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IRecordConfig
        : ISDKConfig
    {
        /// <summary>
        /// Read sits at dispatch id 21 and must stay before Execute to keep the vtable order.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Read([In, Optional
            , MarshalAs(UnmanagedType.Struct)] object pParamSet);
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID
            , [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }
}
