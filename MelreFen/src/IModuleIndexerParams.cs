/*
 * Extends ISDKParams with Set and Get, which write and read one VARIANT value per WASDKParamID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("50ED434B-3E05-48E4-AD14-4A636F710348")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable
        | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IModuleIndexerParams
        : ISDKParams
    {
        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Set([In] WASDKParamID id,
            [In, MarshalAs(UnmanagedType.Struct)] object newVal);
        /// <summary>
        /// The VARIANT comes back as a boxed object, so the caller casts it to the type it expects
        /// for that id.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Get([In] WASDKParamID id);
    }
}
