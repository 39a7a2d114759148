/*
 * Declares the .NET view of a native COM automation library, so managed code can read device,
 * location, heart-rate, height and module settings and data through runtime-generated proxies.
 * Each interface is dual: early-bound calls go through vtable slots in declaration order, while
 * late-bound callers reach the same members through IDispatch by the DispId numbers. Config
 * interfaces share a Read/Execute pair at DispIds 21 and 22. Data interfaces share Request,
 * Properties, GetParams, Execute and GetErrorData at DispIds 21 to 25. Collections are reached by
 * index or through a standard COM enumerator.
 */
namespace MelreFen {
    using System.Runtime.InteropServices;
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Declared members fill this interface's own vtable in the order written, so moving, adding or
    /// removing a member shifts every later slot and breaks early-bound calls into the native
    /// object. FNonExtensible means late-bound callers can reach only the listed DispIds.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("F4983755-705D-4DA5-BA9F-75D4766E7D60")]
    public interface IDeviceConfig2 : IDeviceConfig {
        #region IDeviceConfig Members
        
        #region ISDKConfig Members
        
        #region Methods

        /// <summary>
        /// The optional argument travels as a VARIANT, so callers may omit it or pass any
        /// automation-compatible value. Read and Execute use DispIds 21 and 22 on every config
        /// interface here, so one late-bound helper can drive any of them.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        /// <summary>
        /// The command is identified by a WASDKCommandID value. Any extra arguments go in a single
        /// optional VARIANT rather than typed parameters, so the native side decides how to
        /// interpret them.
        /// </summary>
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);

        #endregion

        #region Properties
        /// <summary>
        /// A DateTime returned from COM crosses the boundary as an OLE Automation DATE (a double),
        /// so precision below a millisecond is not kept.
        /// </summary>
        [DispId(1)]
        DateTime STime {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(2)]
        int StandbyInterval {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(3)]
        int AutoOffInterval {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Under COM interop the bool properties here default to VARIANT_BOOL, where the native
        /// side uses -1 for true and 0 for false.
        /// </summary>
        [DispId(4)]
        bool DisableStandbyExtPower {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(5)]
        bool DisableAutoOffExtPower {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(6)]
        bool AudioBeeperEnabled {
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Enum-typed properties are marshaled as their underlying integer, so a value the enum
        /// does not declare still arrives, just unnamed.
        /// </summary>
        [DispId(7)]
        DeviceLanguage Language {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(8)]
        DeviceDisplayDateFormat DisplayDateFormat {
            [DispId(8)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(9)]
        DeviceDisplayTimeFormat DisplayTimeFormat {
            [DispId(9)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(10)]
        DeviceSupplyVoltage SupplyVoltage {
            [DispId(10)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        #endregion
        #endregion
        #endregion

        #region IDeviceConfig2 Members
        /// <summary>
        /// The native string is returned as a BSTR; the marshaler copies it into a managed string
        /// and frees the native buffer, so callers own nothing to release.
        /// </summary>
        [DispId(11)]
        string DeviceID {
            [DispId(11)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [DispId(12)]
        int CharSetPage {
            [DispId(12)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(13)]
        string PracticeName {
            [DispId(13)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [DispId(14)]
        bool DSTEnabled {
            [DispId(14)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(15)]
        DeviceMode Mode {
            [DispId(15)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Unlike StandbyInterval and AutoOffInterval, which are int, this interval is a 16-bit
        /// short, so its range is -32768 to 32767.
        /// </summary>
        [DispId(16)]
        short DisplayOffInterval {
            [DispId(16)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(17)]
        bool DisableDisplayOffExtPower {
            [DispId(17)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(18)]
        DeviceLineFrequency LineFrequency {
            [DispId(18)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        #endregion
    }

    /// <summary>
    /// The shared data members take DispIds 21 to 25 and come first in the vtable. The
    /// device-specific accessors follow at DispIds 7 to 12, so slot order and DispId order differ
    /// and neither can be inferred from the other.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("709389AD-06F3-44CE-A991-5A80BF94B711")]
    public interface IDeviceData : ISDKData {
        #region ISDKData Members

        #region Methods
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        /// <summary>
        /// This returns the base ISDKConfig interface. To see device-specific properties, callers
        /// must cast the result to a concrete config interface, which triggers a COM
        /// QueryInterface.
        /// </summary>
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKConfig Properties();
        
        /// <summary>
        /// The returned parameter object is chosen by the WASDKParamSetID. It comes back typed only
        /// as ISDKParams, so a cast is needed to reach members such as Set and Get.
        /// </summary>
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKParams GetParams([In] WASDKParamSetID id);
        
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        
        /// <summary>
        /// Error details come back as a separate COM object rather than through exceptions thrown
        /// by this method. The optional VARIANT can narrow what is asked for.
        /// </summary>
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        #endregion
        #endregion

        #region IDeviceData Members

        #region Methods
        /// <summary>
        /// Each accessor marshals back an interface pointer wrapped in a runtime callable wrapper;
        /// repeated calls go back to the native object each time.
        /// </summary>
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAPatientData ActivePatient();
        
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAClinicianData ActiveClinician();
        
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAComponents GetComponents();
        
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAModules GetModules();
        
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WARecords GetRecords();
        
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WADatum GetDatum();
        #endregion
        #endregion
    }

    /// <summary>
    /// This is a minimal collection: it has an Item accessor only, with no count and no enumerator.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("D45A2074-C1E9-4D66-B1E4-D4C766074E5C")]
    public interface IDevices {
        #region Methods

        /// <summary>
        /// The index is an int. The valid range and the response to an out-of-range value are
        /// decided by the native implementation.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WADeviceData Item([In] int Index);
        #endregion
    }

    /// <summary>
    /// Parameters are stored as a bag keyed by WASDKParamID, with values carried as VARIANTs in
    /// both directions. A caller sets entries and then passes this object as the optional argument
    /// of a call.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("8B3096C6-6D05-4890-A73A-AE947F81D414")]
    public interface IErrorDataParams : ISDKParams {
        #region Methods

        /// <summary>
        /// The value is marshaled as a VARIANT, so strings, numbers, dates and nulls are all
        /// accepted by the signature. Any type checking happens natively.
        /// </summary>
        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Set([In] WASDKParamID id, [In, MarshalAs(UnmanagedType.Struct)] object newVal);
        
        /// <summary>
        /// The result comes back as a VARIANT unboxed to object, so callers must cast to the
        /// expected CLR type, for example int or string.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Get([In] WASDKParamID id);
        #endregion
    }

    /// <summary>
    /// This interface does not derive from ISDKData, yet it still exposes GetErrorData at DispId
    /// 25, the same ID the data interfaces use.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("9ABAD4C3-A1E0-43F4-9CF4-D2B899814B83")]
    public interface IHeartRateNumericData {
        #region Properties

        /// <summary>
        /// This is a COM parameterized property: C# shows it as an indexer, and IndexerName gives
        /// it the name STime. The TimeFormat argument picks how the native side produces the
        /// timestamp.
        /// </summary>
        [DispId(1)]
        [IndexerName("STime")]
        DateTime this[[In] TimeFormat Format] {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(2)]
        DataStatus Status {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(3)]
        HeartRateExtStatus ExtStatus {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(4)]
        HeartRateSource Source {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(5)]
        HeartRateMode Mode {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(6)]
        HeartRateMethod Method {
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The heart-rate value is returned as a nested INumeric object rather than a plain number,
        /// so reading it needs a second COM call.
        /// </summary>
        [DispId(7)]
        INumeric HR {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        #endregion

        #region IHeartRateNumericData Members
        /// <summary>
        /// This sits after the seven properties in the vtable but keeps DispId 25. Placing it
        /// elsewhere would move its slot.
        /// </summary>
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        #endregion
    }

    /// <summary>
    /// This interface declares only the shared Read/Execute pair and no properties.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("A112D85F-02E4-4061-B21A-104D464DB251")]
    public interface IHeightConfig : ISDKConfig {
        #region Methods

        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        #endregion
    }


    /// <summary>
    /// The five shared data members are listed in the same order and with the same DispIds as in
    /// IDeviceData.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("C6970441-6318-4FA2-8CAA-6B86917BBB40")]
    public interface IHeightData : ISDKData {
        #region ISDKData Members

        #region Methods
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKConfig Properties();
        
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKParams GetParams([In] WASDKParamSetID id);
        
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        #endregion
        #endregion
    }

    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("FE8FFC98-F055-45A1-8ACE-90E1585689ED")]
    public interface ILocation : ISDKData {
        #region ISDKData Members

        #region Methods
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKConfig Properties();
        
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISDKParams GetParams([In] WASDKParamSetID id);
        
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        #endregion
        #endregion
    }

    /// <summary>
    /// Properties are read-only here. The six strings are separate BSTR reads, so reading all of
    /// them costs six COM calls.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("AE79F225-4878-49B0-9B3A-76AA5DB63EA4")]
    public interface ILocationConfig : ISDKConfig {
        #region Methods

        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        #endregion

        #region Properties

        [DispId(1)]
        string Facility {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [DispId(2)]
        string Building {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [DispId(3)]
        string Floor {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [DispId(4)]
        string Unit {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [DispId(5)]
        string Room {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [DispId(6)]
        string Bed {
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [DispId(7)]
        LocationSource Source {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        #endregion
    }

    /// <summary>
    /// Implementing IEnumerable lets C# foreach walk the native collection through the
    /// GetEnumerator bridge below.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("46789CE9-584D-4184-95CC-7121962B72AF")]
    public interface IModuleCollection : System.Collections.IEnumerable {
        #region Methods
        /// <summary>
        /// DispId -4 is the standard automation new-enum ID. The custom marshaler wraps the
        /// returned native IEnumVARIANT as a managed IEnumerator, and FRestricted hides the member
        /// from scripting browsers.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        System.Collections.IEnumerator GetEnumerator();
        #endregion
        #region Properties

        /// <summary>
        /// DispId 0 with FDefaultCollelem makes this the default member, so late-bound callers can
        /// write collection(index). The index is a VARIANT, so its accepted types are settled
        /// natively.
        /// </summary>
        [DispId(0)]
        WAModuleData this[[In, MarshalAs(UnmanagedType.Struct)] object Index] {
            [DispId(0)]
            [TypeLibFunc(TypeLibFuncFlags.FDefaultCollelem)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Reading count is a live COM call, not a cached value. Use it to bound loops that go
        /// through the indexer.
        /// </summary>
        [DispId(1)]
        int count {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        #endregion
    }

    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("8DA21CE6-3589-4AC9-AD2B-C393F2352ABB")]
    public interface IModuleConfig : ISDKConfig {
        #region ISDKConfig Members

        #region Methods

        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        #endregion
        #endregion
    }

    /// <summary>
    /// This interface restates Read and Execute with the same DispIds as IModuleConfig, then adds
    /// four read-only properties after them in its vtable.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("0CB49F6D-1E7D-47E0-9BE8-51B244866F90")]
    public interface IModuleConfig2 : IModuleConfig {
        #region ISDKConfig Members
        #region Methods
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        #endregion

        #endregion

        #region IModuleConfig Members

        #region Properties

        [DispId(1)]
        bool Enabled {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [DispId(2)]
        string Key {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        [DispId(3)]
        ModuleSupportBits SupportBits {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// This is a single byte, so the value is limited to 0 through 255.
        /// </summary>
        [DispId(4)]
        byte CompatibilityVersion {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        #endregion
        #endregion
    }
}
