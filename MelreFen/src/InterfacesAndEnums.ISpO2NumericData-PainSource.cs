/*
 * Declares COM interop views of SpO2, temperature, weight, vitals-record, connectivity and
 * XML-serialization objects, plus the enumerations their properties return. Every interface is
 * ComImport with InternalCall members, so the runtime forwards each call to the native object:
 * early-bound calls go through vtable slots in declaration order, and late-bound IDispatch callers
 * use the DispId values. Reordering or inserting members therefore changes which native method a
 * call reaches. Interfaces extending ISDKData redeclare its members with new because a ComImport
 * interface's vtable holds only the members it declares itself.
 */
namespace MelreFen
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Read-only view of one SpO2 numeric sample: the indexer returns its timestamp in the
    /// requested TimeFormat, and each quantity and its confidence comes back as a separate INumeric
    /// interface pointer, not a plain number. DispIds 1 to 14 are contiguous, and GetErrorData sits
    /// at 0x19, the dispatch id GetErrorData uses on every data interface here.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation), Guid("A97A3865-DEFE-4FC0-97F7-E260FD3DFDA3")]
    [ComImport]
    public interface ISpO2NumericData
    {
        /// <summary>
        /// IndexerName renames the indexer in metadata to STime so it binds to the COM property of
        /// that name; C# callers still write data[format].
        /// </summary>
        [DispId(1), IndexerName("STime")]
        DateTime this[[In] TimeFormat Format] { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(2)]
        SpO2NumericExtStatus ExtStatus { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(3)]
        SpO2Module Source { [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(4)]
        INumeric Sat { [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(5)]
        INumeric HR { [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(6)]
        INumeric PI { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(7)]
        DataStatus Status { [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(8)]
        INumeric ElapsedSatSeconds { [DispId(8), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(9)]
        INumeric TotalSatSeconds { [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(10)]
        INumeric SatConfidence { [MethodImpl(MethodImplOptions.InternalCall), DispId(10)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(11)]
        INumeric HRConfidence { [MethodImpl(MethodImplOptions.InternalCall), DispId(11)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(12)]
        INumeric PIConfidence { [MethodImpl(MethodImplOptions.InternalCall), DispId(12)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(13)]
        INumeric PVIConfidence { [DispId(13), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(14)]
        INumeric PVI { [DispId(14), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Declared last, so it takes the final vtable slot; pParams crosses as a VARIANT and
        /// callers may omit it.
        /// </summary>
        [DispId(0x19)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        WAErrorData GetErrorData([MarshalAs(UnmanagedType.Struct), In, Optional] object pParams);
    }

    /// <summary>
    /// Automation collection exposed both by index and by enumeration; extending IEnumerable lets
    /// foreach run directly on the wrapper.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation), Guid("28DCFB8D-F03A-4B6E-8305-1A1BB28975F8")]
    [ComImport]
    public interface ITempCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard DISPID_NEWENUM; the custom marshaler wraps the native
        /// IEnumVARIANT as an IEnumerator, and FRestricted hides the member from scripting clients.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [TypeLibFunc(TypeLibFuncFlags.FRestricted), MethodImpl(MethodImplOptions.InternalCall), DispId(-4)]
        new System.Collections.IEnumerator GetEnumerator();
        /// <summary>
        /// DispId 0 with FDefaultCollelem makes this the default member; each element arrives as a
        /// raw IDispatch object, so callers must cast it to the interface they expect.
        /// </summary>
        [DispId(0)]
        object this[[In] int Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall), TypeLibFunc(TypeLibFuncFlags.FDefaultCollelem)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(1)]
        int count { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    /// <summary>
    /// Read takes an optional parameter-set VARIANT and Execute runs a WASDKCommandID with an
    /// optional VARIANT argument, at DispIds 0x15 and 0x16.
    /// </summary>
    [Guid("159315B0-15A2-48A9-84B3-DA9A087962AC"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation)]
    [ComImport]
    public interface ITempConfig : ISDKConfig
    {
        [DispId(0x15)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Read([MarshalAs(UnmanagedType.Struct), Optional, In] object pParamSet);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x16)]
        void Execute([In] WASDKCommandID commandID, [MarshalAs(UnmanagedType.Struct), In, Optional] object pParams);
    }

    /// <summary>
    /// Request comes first, then Properties, GetParams, Execute and GetErrorData are redeclared
    /// with new so their slots follow it; Status and TEMPERATURE sit last in the vtable even though
    /// their DispIds are 1 and 2, since DispIds and slot order are independent.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation), Guid("A8F837E7-A335-4800-AE70-201AC1169298")]
    [ComImport]
    public interface ITempData : ISDKData
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x15)]
        void Request([MarshalAs(UnmanagedType.Struct), Optional, In] object pParamSet);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x16)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new ISDKConfig Properties();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x17)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new ISDKParams GetParams([In] WASDKParamSetID id);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x18)]
        new void Execute([In] WASDKCommandID commandID, [MarshalAs(UnmanagedType.Struct), In, Optional] object pParams);
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x19)]
        new WAErrorData GetErrorData([MarshalAs(UnmanagedType.Struct), Optional, In] object pParams);
        /// <summary>
        /// Status of the reading latched by the last Request and the temperature in the display unit.
        /// </summary>
        [DispId(1)]
        DataStatus Status { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }
        /// <summary>
        /// Returned as a plain float, unlike ITempNumericData.TEMPERATURE, which returns an
        /// INumeric.
        /// </summary>
        [DispId(2)]
        float TEMPERATURE { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; }
    }

    /// <summary>
    /// Timestamped temperature sample carrying status, source, mode and method enums; it mirrors
    /// the layout of ISpO2NumericData, with GetErrorData again at 0x19.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation), Guid("E614DD87-691C-44C1-A093-207D8DFB1740")]
    [ComImport]
    public interface ITempNumericData
    {
        [IndexerName("STime")]
        [DispId(1)]
        DateTime this[[In] TimeFormat Format] { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }
        [DispId(2)]
        DataStatus Status { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] get; }
        [DispId(3)]
        TempExtStatus ExtStatus { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; }
        [DispId(4)]
        TempModule Source { [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(5)]
        TempMode Mode { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] get; }
        [DispId(6)]
        TempMethod Method { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(7)]
        INumeric TEMPERATURE { [DispId(7), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x19), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAErrorData GetErrorData([Optional, MarshalAs(UnmanagedType.Struct), In] object pParams);
    }

    /// <summary>
    /// Record-level data object: after the same ISDKData redeclarations as ITempData, it adds a
    /// TestDate indexer, BSTR identifiers, a Container collection, state and trend enums, and a
    /// count method.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation), Guid("F12B3E28-EF84-4DB1-944A-60F894F374D6")]
    [ComImport]
    public interface IVitalsRecord : ISDKData
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x15)]
        void Request([MarshalAs(UnmanagedType.Struct), In, Optional] object pParamSet);
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x16)]
        new ISDKConfig Properties();
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x17)]
        new ISDKParams GetParams([In] WASDKParamSetID id);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x18)]
        new void Execute([In] WASDKCommandID commandID, [MarshalAs(UnmanagedType.Struct), In, Optional] object pParams);
        [DispId(0x19), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new WAErrorData GetErrorData([Optional, In, MarshalAs(UnmanagedType.Struct)] object pParams);
        [DispId(1), IndexerName("TestDate")]
        DateTime this[[In] TimeFormat Format] { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(2)]
        string TestGuid { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(3)]
        string OrderID { [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// System.Collections is not imported here, so ICollection resolves to a type outside it,
        /// marshaled as an interface pointer.
        /// </summary>
        [DispId(4)]
        ICollection Container { [DispId(4), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(5)]
        ConfirmedStates ConfirmedState { [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(6)]
        TrendTypes TrendType { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// A method rather than a property, so late-bound callers must invoke DispId 7 as a method
        /// call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        int GetCount();
    }

    /// <summary>
    /// Connection entry point: Connect takes an optional pathname VARIANT, IsConnected reports the
    /// link state, and Configuration and GetDevices return the configuration manager and device
    /// objects.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation), Guid("47136CA3-20FE-423D-A3E0-AED0E01A257D")]
    [ComImport]
    public interface IWAConnectivity
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void Connect([MarshalAs(UnmanagedType.Struct), In, Optional] object varPathname);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void Disconnect();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WAConfigManager Configuration();
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WADevices GetDevices();
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
        bool IsConnected();
    }

    /// <summary>
    /// Same shape and DispIds as ITempConfig: Read at 0x15 and Execute at 0x16.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation), Guid("DE3D517C-D208-486F-A25C-A4C3DF3C6086")]
    [ComImport]
    public interface IWeightConfig : ISDKConfig
    {
        [DispId(0x15), MethodImpl(MethodImplOptions.InternalCall)]
        void Read([MarshalAs(UnmanagedType.Struct), In, Optional] object pParamSet);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x16)]
        void Execute([In] WASDKCommandID commandID, [MarshalAs(UnmanagedType.Struct), In, Optional] object pParams);
    }

    /// <summary>
    /// Same layout as ITempData without reading properties: Request plus the redeclared ISDKData
    /// members, at DispIds 0x15 to 0x19.
    /// </summary>
    [Guid("E4661275-9113-4BA8-B007-20875C7C3440"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation)]
    [ComImport]
    public interface IWeightData : ISDKData
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x15)]
        void Request([MarshalAs(UnmanagedType.Struct), In, Optional] object pParamSet);
        [DispId(0x16), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new ISDKConfig Properties();
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x17), MethodImpl(MethodImplOptions.InternalCall)]
        new ISDKParams GetParams([In] WASDKParamSetID id);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x18)]
        new void Execute([In] WASDKCommandID commandID, [MarshalAs(UnmanagedType.Struct), In, Optional] object pParams);
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x19), MethodImpl(MethodImplOptions.InternalCall)]
        new WAErrorData GetErrorData([MarshalAs(UnmanagedType.Struct), Optional, In] object pParams);
    }

    /// <summary>
    /// A COM contract in this namespace, distinct from System.Xml.Serialization.IXmlSerializable;
    /// code importing both namespaces must qualify the name.
    /// </summary>
    [Guid("DCCBE3D4-04E2-4E45-9DC6-12B96A357100"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation)]
    [ComImport]
    public interface IXmlSerializable
    {
        /// <summary>
        /// stream crosses as a VARIANT, Encoding as a BSTR and BOM as a bool.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        void WriteXml([MarshalAs(UnmanagedType.Struct), In] object stream, [In, MarshalAs(UnmanagedType.BStr)] string Encoding, [In] bool BOM);

        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void ReadXml([MarshalAs(UnmanagedType.Struct), In] object stream);
        /// <summary>
        /// The schema comes back as a VARIANT unwrapped into an object, so its runtime type depends
        /// on what the native side stores.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetSchema();
    }

    /// <summary>
    /// Plain ordinals 0 to 3; an uninitialized field reads as LOCSOURCE_NONE.
    /// </summary>
    public enum LocationSource
    {
        LOCSOURCE_NONE = 0,
        LOCSOURCE_BOLTED_DOWN = 1,
        LOCSOURCE_HARD_WIRED = 2,
        LOCSOURCE_USER_ENTERED = 3
    }

    /// <summary>
    /// Values are sparse, grouped in numeric ranges: 0 to 11, 16 to 22, 32 to 33, the single values
    /// 40, 48, 49, 56 and 64, then 192 to 207, with MS_ALL highest at 255. Casting a number from a
    /// gap, such as 12, gives a value with no name, so code must not step through members by
    /// incrementing.
    /// </summary>
    public enum ModuleSpecies
    {
        MODULE_STANDARD = 0,
        DEVICE_FIRMWARE = 1,
        HARDWARE = 2,
        BOOTLOADER = 3,
        BOOTRECOVERY = 4,
        MS_INITBOOTLOADER = 5,
        MS_OPERATINGSYSTEM = 6,
        MS_FONT = 7,
        MS_AUXILIARYHOST = 8,
        MS_AUXILIARYHARDWARE = 9,
        MS_AUXILIARYBOOTLOADER = 10,
        MS_AUXILIARYOPERATINGSYSTEM = 11,
        NIBP_MODULE = 16,
        NIBP_SAFETYALG = 17,
        NIBP_STEPALG = 18,
        NIBP_FASTALG = 19,
        NIBP_NEONATSTEPALG = 20,
        NIBP_POEMALG = 21,
        MS_NIBPSTEPAOALG = 22,
        TEMP_MODULE = 32,
        SURETEMPALG = 33,
        SPO2_MODULE = 40,
        ECG_MODULE = 48,
        MEANS = 49,
        SPIROMETRYMODULE = 56,
        MS_CO2MODULE = 64,
        FRONTEND = 192,
        PPP = 193,
        SECUREDIGITALCARD = 194,
        MS_PRINTER = 195,
        MS_COMMSMODULE = 196,
        MS_RADIO = 197,
        MS_BARCODE = 198,
        MS_SCALE = 199,
        MS_BATTERY = 200,
        MS_SPHBMODULE = 201,
        MS_SPMETMODULE = 202,
        MS_SPOCMODULE = 203,
        MS_SPCOMODULE = 204,
        MS_RESPIRATIONMODULE = 205,
        MS_IDS = 206,
        MS_PATIENTMOTIONMODULE = 207,
        MS_ALL = 255
    }

    /// <summary>
    /// Consecutive ordinals, not powers of two and without [Flags], so OR-ing members collides:
    /// MSB_Spot | MSB_ContinuousAlarms is 1 | 2 = 3, which equals MSB_EpisodicAlarms.
    /// </summary>
    public enum ModuleSupportBits
    {
        MSB_Continuous = 0,
        MSB_Spot = 1,
        MSB_ContinuousAlarms = 2,
        MSB_EpisodicAlarms = 3
    }

    /// <summary>
    /// NIBP_MMHG is 0, so a default-initialized value reads as that unit.
    /// </summary>
    public enum NIBPDisplayUnits
    {
        NIBP_MMHG = 0,
        NIBP_KPA = 1
    }

    /// <summary>
    /// NIBPEXTSTATUS_NONE and RD_OK share the value 0, so they compare equal, a switch listing both
    /// labels will not compile, and which name ToString prints for 0 is not guaranteed.
    /// </summary>
    public enum NIBPExtStatus
    {
        NIBPEXTSTATUS_NONE = 0,
        RD_OK = 0,
        RD_ABORT = 1,
        RD_NOT_AVAIL = 2,
        RD_SPLAT = 3,
        RD_ARTIFACT = 4,
        RD_LOW_INFLAT = 5,
        RD_KINKED_TUBE = 6,
        RD_EARLY_DUMP = 7,
        RD_NOT_ENOUGH_DATA = 8,
        RD_PATIENT_INVALID = 9,
        RD_REINF_TOO_LATE = 10,
        RD_REINF_LIMIT = 11,
        RD_BLEED = 12,
        RD_LEAK = 13,
        RD_SAFETY_FAULT = 14,
        RD_ZERO_FAULT = 15
    }

    /// <summary>
    /// NIBP_DISABLE is 0, so an unset field reads as disabled.
    /// </summary>
    public enum NIBPMAPDisplay
    {
        NIBP_DISABLE = 0,
        NIBP_ENABLE = 1
    }

    /// <summary>
    /// Values 0 to 4 are generic origins and 10 to 14 name specific methods; 5 to 9 have no names.
    /// </summary>
    public enum NIBPMethod
    {
        NIBPMETHOD_NONE = 0,
        NIBPMETHOD_UNKNOWN = 1,
        NIBPMETHOD_MANUAL = 2,
        NIBPMETHOD_DEVICE = 3,
        NIBPMETHOD_REMOTE = 4,
        FAST_BP = 10,
        STEP_BP = 11,
        NEONATAL_STEP_BP = 12,
        LINEAR_DEFLATION_BP = 13,
        AVERAGE_BP = 14
    }

    /// <summary>
    /// Same split as NIBPMethod: NONE and UNKNOWN at 0 and 1, named modes starting at 10.
    /// </summary>
    public enum NIBPMode
    {
        NIBPMODE_NONE = 0,
        NIBPMODE_UNKNOWN = 1,
        ADULT = 10,
        NEONATAL = 11,
        PEDIATRIC = 12
    }

    /// <summary>
    /// Named sources start at 10 after the NONE and UNKNOWN pair, and NIBPSOURCE_MODG at 14 is the
    /// only prefixed member in that range.
    /// </summary>
    public enum NIBPSource
    {
        NIBPSOURCE_NONE = 0,
        NIBPSOURCE_UNKNOWN = 1,
        CVSM = 10,
        MODB = 11,
        MODF = 12,
        POEM = 13,
        NIBPSOURCE_MODG = 14
    }

    /// <summary>
    /// Fourteen consecutive ordinals in groups: range states 0 to 3, alarm states 4 to 7, then 8 to
    /// 13. Like ModuleSupportBits they are not distinct bits, so SB_OverRange | SB_UnderRange gives
    /// 3, which is SB_UndeterminedRange.
    /// </summary>
    public enum NumericStatusBits
    {
        SB_ValidRange = 0,
        SB_OverRange = 1,
        SB_UnderRange = 2,
        SB_UndeterminedRange = 3,
        SB_NoAlarm = 4,
        SB_UpperLimitAlarm = 5,
        SB_LowerLimitAlarm = 6,
        SB_OtherAlarm = 7,
        SB_NumericActive = 8,
        SB_Continuous = 9,
        SB_SpotOld = 10,
        SB_SpotRecent = 11,
        SB_SpotNew = 12,
        SB_Dubious = 13
    }

    /// <summary>
    /// Only the zero member is named, so any nonzero value read from the native side prints as its
    /// number.
    /// </summary>
    public enum PainExtStatus
    {
        PAINEXTSTATUS_NONE = 0
    }

    /// <summary>
    /// Values 0 to 4 match NIBPMethod's NONE, UNKNOWN, MANUAL, DEVICE and REMOTE numerically,
    /// though converting between the two enums still needs an explicit cast.
    /// </summary>
    public enum PainMethod
    {
        PAINMETHOD_NONE = 0,
        PAINMETHOD_UNKNOWN = 1,
        PAINMETHOD_MANUAL = 2,
        PAINMETHOD_DEVICE = 3,
        PAINMETHOD_REMOTE = 4
    }

    /// <summary>
    /// Only NONE and UNKNOWN are named; any other value read into this type prints as its number.
    /// </summary>
    public enum PainMode
    {
        PAINMODE_NONE = 0,
        PAINMODE_UNKNOWN = 1
    }

    /// <summary>
    /// Same two named values as PainMode, at the same numbers 0 and 1.
    /// </summary>
    public enum PainSource
    {
        PAINSOURCE_NONE = 0,
        PAINSOURCE_UNKNOWN = 1
    }
}
