/*
 * Declares a read-only COM view that pairs the numeric reading, reached through NIBPData, with its
 * context: status, a time stamp, mode, patient position, cuff size and location, source and
 * method. It does not derive from ISDKData and has no Request. Even so, GetErrorData keeps
 * dispatch id 25, the same id the data interfaces use.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("D377E79B-A82C-450B-A0D6-B3C1B623AF58")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface INIBPDataModifiers
    {
        /// <summary>
        /// Returns an INIBPNumericData interface pointer, in which each value carries its own
        /// status bits.
        /// </summary>
        [DispId(1)]
        INIBPNumericData NIBPData
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// Dispatch ids run from 1 to 9 in declaration order. Keep that order, since it also sets
        /// the vtable slots.
        /// </summary>
        [DispId(2)]
        DataStatus Status
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// IndexerName compiles this indexer as a property named STime, matching the COM property
        /// that takes a TimeFormat argument. C# callers still write obj[format].
        /// </summary>
        [DispId(3)]
        [IndexerName("STime")]
        DateTime this[[In] TimeFormat Format]
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(4)]
        NIBPMode Mode
        {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(5)]
        PatientPositions PatientPosition
        {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(6)]
        CuffSizes CuffSize
        {
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(7)]
        CuffLocations CuffLocation
        {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(8)]
        NIBPSource Source
        {
            [DispId(8)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(9)]
        NIBPMethod Method
        {
            [DispId(9)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([In, Optional
            , MarshalAs(UnmanagedType.Struct)] object pParams);
    }
}
