/*
 * Declares managed views of COM dual interfaces for clinician records, collections, configuration
 * management, custom data and device commands. No logic runs here: each InternalCall member is
 * carried out by the runtime's COM interop layer, which calls the object behind the interface
 * pointer. Arguments cross that boundary as VARIANTs, BSTRs and interface pointers. The order of
 * members in each interface fixes its vtable slots, and the DispIds fix late-bound calls, so
 * neither can change unless the COM type definition changes in the same way.
 */
namespace MelreFen
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid is the interface ID the runtime uses in QueryInterface when casting a COM object to
    /// this type. The dual and dispatchable flags mean callers can reach it through the vtable or
    /// through IDispatch with the DispIds below.
    /// </summary>
    [ComImport, Guid("A80E6126-72C3-4612-A55A-66057D309DED"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IClinicianData : ISDKData
    {
        /// <summary>
        /// UnmanagedType.Struct on an object parameter marshals it as a VARIANT, so the set passed
        /// here can be any value a VARIANT can hold.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x15)]
        void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        /// <summary>
        /// The returned interface pointer arrives as a runtime callable wrapper typed as
        /// ISDKConfig.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x16)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKConfig Properties();
        /// <summary>
        /// The enum argument is passed by value as its underlying integer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKParams GetParams([In] WASDKParamSetID id);
        /// <summary>
        /// The command ID chooses the action, and pParams travels as a VARIANT alongside it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x18)]
        void Execute([In] WASDKCommandID commandID, [Optional, In, MarshalAs(UnmanagedType.Struct)] object pParams);
        /// <summary>
        /// The optional VARIANT argument is passed through unchanged, and the result is wrapped as
        /// WAErrorData.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x19)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([In, MarshalAs(UnmanagedType.Struct), Optional] object pParams);
    }

    /// <summary>
    /// A ComImport interface's vtable is laid out only from members declared on it, not from
    /// inherited ones. So this interface repeats the five IClinicianData methods with new, in the
    /// same order and with the same DispIds (0x15 to 0x19), before adding its own members.
    /// </summary>
    [ComImport, Guid("2300ADD4-C632-45B4-84A9-D8333DDFC42B"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IClinicianData2 : IClinicianData
    {
        /// <summary>
        /// Reordering or dropping these redeclared members would shift every later slot, and calls
        /// through the vtable would reach the wrong COM method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x15)]
        new void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x16)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new ISDKConfig Properties();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new ISDKParams GetParams([In] WASDKParamSetID id);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x18)]
        new void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x19)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        /// <summary>
        /// The COM date value is marshaled to a DateTime. These read-only properties use DispIds 1
        /// to 11, which stay clear of the method range that starts at 0x15.
        /// </summary>
        [DispId(1)]
        DateTime STime { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] get; }
        [DispId(2)]
        DataStatus Status { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] get; }
        [DispId(3)]
        ClinicianExtStatus ExtStatus { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)] get; }
        [DispId(4)]
        ClinicianSource Source { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)] get; }
        [DispId(5)]
        ClinicianMode Mode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)] get; }
        [DispId(6)]
        ClinicianMethod Method { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)] get; }
        /// <summary>
        /// The interop layer converts each returned BSTR to a string and frees the native buffer.
        /// </summary>
        [DispId(7)]
        string Identifier { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(8)]
        string IdentifierExt { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(9)]
        string LastName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(9)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(10)]
        string FirstName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(11)]
        string MiddleName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(11)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// Inside namespace MelreFen, the name ICollection binds to this interface rather than to
    /// System.Collections.ICollection, because members of the namespace take precedence over the
    /// using directive.
    /// </summary>
    [ComImport, Guid("B470B021-8120-4AAB-8C85-2EFDCCE53963"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface ICollection : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard DISPID_NEWENUM. The custom marshaler wraps the native
        /// IEnumVARIANT as an IEnumerator, so foreach works over the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(-4), TypeLibFunc(TypeLibFuncFlags.FRestricted)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// DispId 0 makes this the default member. The VARIANT index comes back as an IDispatch
        /// pointer typed as object, so the caller casts it to a concrete interface.
        /// </summary>
        [DispId(0)]
        object this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), TypeLibFunc(TypeLibFuncFlags.FDefaultBind), DispId(0)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        /// <summary>
        /// Exposed under the lowercase name count at DispId 1, matching the other collection
        /// interfaces in this namespace.
        /// </summary>
        [DispId(1)]
        int count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] get; }
    }

    /// <summary>
    /// Exposes a single lookup keyed by WASDKObjectID.
    /// </summary>
    [ComImport, Guid("D8C6C9B4-0295-4434-A245-30AD7B98BE84"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IComponents
    {
        /// <summary>
        /// The result is a bare IUnknown wrapped as object. Casting it to a specific interface
        /// makes the runtime call QueryInterface, which throws InvalidCastException if the object
        /// does not support that interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] [return: MarshalAs(UnmanagedType.IUnknown)]
        object Item([In] WASDKObjectID id);
    }

    /// <summary>
    /// Follows the same enumerator, default-indexer and count pattern as ICollection, but its items
    /// are typed as WAConfigElement.
    /// </summary>
    [ComImport, Guid("BD67C3F4-7338-4EC0-94CD-D9FD1918AAC8"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IConfigElementCollection : IEnumerable
    {
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(-4), TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// The index is passed as a VARIANT, and the element comes back as an interface wrapper
        /// rather than as IDispatch.
        /// </summary>
        [DispId(0)]
        WAConfigElement this[[MarshalAs(UnmanagedType.Struct), In] object Index] { [TypeLibFunc(TypeLibFuncFlags.FDefaultBind), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(1)]
        int count { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
    }

    /// <summary>
    /// Groups transport entries keyed by protocol, transport type and a string key, together with
    /// loading, saving and releasing the configuration.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), Guid("B0E60E54-C42E-4900-8A5C-461FD8E69820")]
    public interface IConfigManager
    {
        /// <summary>
        /// GetTransport, AddTransport and RemoveTransport take the same three-part key. The string
        /// key is marshaled to a BSTR for the call and freed by the interop layer afterwards.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)]
        WAConfigElement GetTransport([In] WASDKProtocol sdkProtocol, [In] WASDKTransport sdkTransport, [MarshalAs(UnmanagedType.BStr), In] string transportKey);
        [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        WAConfigElement AddTransport([In] WASDKProtocol sdkProtocol, [In] WASDKTransport sdkTransport, [MarshalAs(UnmanagedType.BStr), In] string transportKey);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        void RemoveTransport([In] WASDKProtocol sdkProtocol, [In] WASDKTransport sdkTransport, [MarshalAs(UnmanagedType.BStr), In] string transportKey);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Load();
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void LoadFile([MarshalAs(UnmanagedType.BStr), In] string bszConfigFile);
        /// <summary>
        /// On COM interfaces a bool parameter marshals by default as a VARIANT_BOOL, with true as
        /// -1 and false as 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        void Save([In] bool bSaveAndRelease);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)]
        void ReleaseConfig();
    }

    /// <summary>
    /// Shares the DataStatus type and the 1-to-7 DispId layout of status, source, mode and method
    /// with IClinicianData2, but carries one string Value.
    /// </summary>
    [ComImport, Guid("0AFD3142-6327-45BC-9761-1E4F9B050405"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface ICustomData
    {
        /// <summary>
        /// IndexerName gives the underlying property the name STime. C# callers use it as
        /// this[format], while COM and reflection see a parameterized property named STime at
        /// DispId 1.
        /// </summary>
        [IndexerName("STime"), DispId(1)]
        DateTime this[[In] TimeFormat Format] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] get; }
        [DispId(2)]
        DataStatus Status { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] get; }
        [DispId(3)]
        CustomDataExtStatus ExtStatus { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)] get; }
        [DispId(4)]
        CustomDataSource Source { [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(5)]
        CustomDataMode Mode { [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        [DispId(6)]
        CustomDataMethod Method { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)] get; }
        /// <summary>
        /// The value arrives as a BSTR that the interop layer converts to a string and frees.
        /// </summary>
        [DispId(7)]
        string Value { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)] get; }
    }

    /// <summary>
    /// Like IComponents it looks items up by WASDKObjectID, but it returns them already typed as
    /// ISDKData.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), Guid("38B06850-9AAE-448F-A1B7-B7B98C430DC5")]
    public interface IDatum
    {
        /// <summary>
        /// Because the return is marshaled as an interface, the object must support ISDKData or the
        /// call fails during marshaling.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)]
        ISDKData Item([In] WASDKObjectID id);
    }

    /// <summary>
    /// Items come back as WADeviceData through the default indexer, and foreach works through the
    /// DispId -4 enumerator.
    /// </summary>
    [ComImport, Guid("735733C1-E4E3-415C-9748-9FE450DC5AD1"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IDeviceCollection : IEnumerable
    {
        [DispId(-4), TypeLibFunc(TypeLibFuncFlags.FRestricted), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// The VARIANT index is passed through unchanged, so its meaning is decided by the COM
        /// object.
        /// </summary>
        [DispId(0)]
        WADeviceData this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.Interface)] [TypeLibFunc(TypeLibFuncFlags.FDefaultBind), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] get; }
        [DispId(1)]
        int count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] get; }
    }

    /// <summary>
    /// Because inherited members are not redeclared here, this interface's own vtable holds just
    /// Set and then Get after the IDispatch slots.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), Guid("873AE40A-ACEE-4F52-AF07-F342AEA158AC")]
    public interface IDeviceCommandParams : ISDKParams
    {
        /// <summary>
        /// Set uses DispId 20 and Get uses 0x15, which is 21. Late-bound callers depend on those
        /// exact numbers.
        /// </summary>
        [DispId(20), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Set([In] WASDKParamID id, [In, MarshalAs(UnmanagedType.Struct)] object newVal);
        /// <summary>
        /// The stored value comes back as a VARIANT and is converted to the matching managed type,
        /// such as an int, string or object.
        /// </summary>
        [DispId(0x15), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Struct)]
        object Get([In] WASDKParamID id);
    }

    /// <summary>
    /// Adds Read and Execute at DispIds 0x15 and 0x16 on top of ISDKConfig. The properties returned
    /// by IClinicianData.Properties are typed as that base interface.
    /// </summary>
    [ComImport, Guid("480ED7BE-8A46-40C7-B163-1A61D91D3048"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IDeviceConfig : ISDKConfig
    {
        /// <summary>
        /// The optional parameter set is passed as a VARIANT, the same way as
        /// IClinicianData.Request.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x15)]
        void Read([In, MarshalAs(UnmanagedType.Struct), Optional] object pParamSet);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x16)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }
}
