/*
 * Declares one value paired with its NumericStatusBits, both read through a dual COM interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("F90F2D3C-3F65-42CE-8B76-735A4F4ADE73")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface INumeric
    {
        /// <summary>
        /// A VARIANT returned as a boxed object. Its .NET type is set by the server, and the caller
        /// must cast it.
        /// </summary>
        [DispId(1)]
        object Value
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }
        [DispId(2)]
        NumericStatusBits StatusBits
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

    }
}
