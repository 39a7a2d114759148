/*
 * Declares an NIBP reading in which Systolic, Diastolic, MAP and PR each come back as an INumeric
 * carrying its own value and status bits. It also has an overall NIBPExtStatus and GetErrorData at
 * dispatch id 25.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("877F8062-D95C-4A04-B1F1-70EE0BA02F65")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface INIBPNumericData
    {
        /// <summary>
        /// Typed as NIBPExtStatus, not the DataStatus that INIBPData and INIBPDataModifiers use.
        /// </summary>
        [DispId(1)]
        NIBPExtStatus Status
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Each read is a separate COM call that returns a new interface pointer. Keep the result
        /// in a local rather than reading the property again for Value and StatusBits.
        /// </summary>
        [DispId(2)]
        INumeric Systolic
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(3)]
        INumeric Diastolic
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(4)]
        INumeric MAP
        {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(5)]
        INumeric PR
        {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([In, Optional
            , MarshalAs(UnmanagedType.Struct)] object pParams);
    }
}
