/*
 * Declares a dual COM lookup whose single method, Item at dispatch id 2, returns a module's data
 * object for a WASDKObjectID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("84F29C32-3366-4A50-9D34-A3910C510C1A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable
        | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IModules
    {
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAModuleData Item([In] WASDKObjectID id);
    }
}
