/*
 * Declares an enumerable COM collection. foreach goes through GetEnumerator, the indexer returns
 * one element by position, and count gives the size.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("5B519DFA-8127-4A65-8284-380CA8666199")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable
        | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface INIBPCollection
        : IEnumerable
    {
        /// <summary>
        /// Dispatch id -4 is the standard new-enum id. The custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator, and FRestricted hides the member from scripting clients.
        /// </summary>
        [DispId(-4)]
        [TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler
            , MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// Dispatch id 0 makes this the default member. Each element comes back as a late-bound
        /// IDispatch object that the caller must cast.
        /// </summary>
        [DispId(0)]
        object this[[In] int Index]
        {
            [DispId(0)]
            [TypeLibFunc(TypeLibFuncFlags.FDefaultCollelem)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAsAttribute(UnmanagedType.IDispatch)]
            get;
        }
        [DispId(1)]
        int count
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
