/*
 * Declares a read-only COM view of one patient record. It holds a date selected by TimeFormat, a
 * GUID string, an identifier, ethnicity, gender, name parts and status bits. Strings arrive as
 * BSTRs converted to .NET strings, and enums cross as their integer values.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    [ComImport]
    [Guid("02BA60D3-1E3A-410D-827C-C6C4C1A5CE6C")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual
        | TypeLibTypeFlags.FNonExtensible)]
    public interface IPatientEthnic
    {
        /// <summary>
        /// IndexerName gives the indexer the COM name SDOB. It takes a TimeFormat and returns a
        /// DateTime, and C# callers write view[format].
        /// </summary>
        [DispId(1)]
        [IndexerName("SDOB")]
        DateTime this[[In] TimeFormat Format]
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// A BSTR string, not a System.Guid, so parse it if a Guid is needed.
        /// </summary>
        [DispId(2)]
        string PatientGuid
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(3)]
        string Identifier
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        /// <summary>
        /// An enum, so a value the server sends outside the declared members still reaches .NET
        /// unchanged as a plain enum value.
        /// </summary>
        [DispId(4)]
        PatientEthnicity Ethnicity
        {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(5)]
        PatientGender Gender
        {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(6)]
        string LastName
        {
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        /// <summary>
        /// Name parts sit at dispatch ids 6 to 9 in this order. Keep it, since it also sets the
        /// vtable slots.
        /// </summary>
        [DispId(7)]
        string SecondLastName
        {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(8)]
        string FirstName
        {
            [DispId(8)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(9)]
        string MiddleInitial
        {
            [DispId(9)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(10)]
        PatientStatusBits StatusBits
        {
            [DispId(10)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

    }
}
