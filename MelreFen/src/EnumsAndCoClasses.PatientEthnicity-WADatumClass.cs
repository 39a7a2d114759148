/*
 * Declares integer enumerations for patient, record, session, respiration, SpHB, SpO2 and
 * temperature values, and managed classes that stand in for COM objects, each identified by the
 * GUID on its class. Each class is marked ComImport and its methods are extern InternalCall, so a
 * call goes through the runtime's COM interop to the native object. Arguments are marshaled as
 * their MarshalAs attributes say, and a failing HRESULT surfaces as a .NET exception. Only
 * WAConnectivityATLClass is flagged FCanCreate. The four data classes share one dispatch-ID
 * layout, 0x15 through 0x19, and the two config classes share another, 0x15 and 0x16.
 */
namespace MelreFen
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    // ** Enum declarations **

    public enum PatientEthnicity
    {
        /// <summary>
        /// Every value here is written out, 0 through 12, so reordering members leaves their
        /// numbers unchanged; default(PatientEthnicity) is ETHNICITY_NONE.
        /// </summary>
        ETHNICITY_NONE = 0,
        ETHNICITY_CAUCASIAN = 1,
        ETHNICITY_ASIAN = 2,
        ETHNICITY_BLACK = 3,
        ETHNICITY_AMERICANINDIAN = 4,
        ETHNICITY_HISPANIC = 5,
        ETHNICITY_OTHER = 6,
        ETHNICITY_ABORIGINAL = 7,
        ETHNICITY_POLYNESIAN = 8,
        ETHNICITY_INDIAN = 9,
        ETHNICITY_ESKIMO = 10,
        ETHNICITY_HAWAIIAN = 11,
        ETHNICITY_PACIFICISLANDER = 12
    }

    /// <summary>
    /// Its only member takes the implicit value 0.
    /// </summary>
    public enum PatientExtStatus
    {
        PATIENTEXTSTATUS_NONE
    }

    public enum PatientGender
    {
        /// <summary>
        /// Values are implicit and start at 0, so default(PatientGender), such as a field that was
        /// never set, is GENDER_MALE rather than GENDER_UNKNOWN (2).
        /// </summary>
        GENDER_MALE,
        GENDER_FEMALE,
        GENDER_UNKNOWN,
        GENDER_UNDEFINED
    }

    public enum PatientMethod
    {
        /// <summary>
        /// PatientMethod, RespMethod, SpHBMethod and SpO2Method, and the first five members of
        /// TempMethod, share this NONE, UNKNOWN, MANUAL, DEVICE, REMOTE layout, so in every one of
        /// them 3 means DEVICE.
        /// </summary>
        PATIENTMETHOD_NONE,
        PATIENTMETHOD_UNKNOWN,
        PATIENTMETHOD_MANUAL,
        PATIENTMETHOD_DEVICE,
        PATIENTMETHOD_REMOTE
    }

    public enum PatientMode
    {
        PATIENTMODE_NONE,
        PATIENTMODE_UNKNOWN
    }

    public enum PatientPositions
    {
        /// <summary>
        /// Explicit values; NONE and UNKNOWN take 0 and 1, as in most enums in this namespace.
        /// </summary>
        PP_NONE = 0,
        PP_UNKNOWN = 1,
        PP_LYING = 2,
        PP_SITTING = 3,
        PP_STANDING = 4
    }

    public enum PatientSource
    {
        PATIENTSOURCE_NONE,
        PATIENTSOURCE_UNKNOWN,
        /// <summary>
        /// Jumps from 1 to 10, so 2 through 9 have no name here; casting 5 to PatientSource yields
        /// an unnamed value, and Enum.IsDefined returns false for it.
        /// </summary>
        PATIENTSOURCE_BARCODE = 10
    }

    public enum PatientStatusBits
    {
        /// <summary>
        /// Members take the implicit values 0 and 1, and the enum carries no Flags attribute.
        /// </summary>
        PATSB_PATIENTID_CONFIRMED,
        PATSB_CONTINUOUS_MONITORED
    }

    public enum RecordOverwriteAction
    {
        /// <summary>
        /// AUTO_OVERWRITE is 0 and is therefore the default value of this type.
        /// </summary>
        AUTO_OVERWRITE,
        ASK_OVERWRITE,
        DO_NOT_OVERWRITE
    }

    public enum RecordSaveMethod
    {
        SAVE_AUTOMATIC,
        SAVE_MANUAL
    }

    public enum RecordSendMedia
    {
        MEDIA_RS232,
        MEDIA_USB,
        MEDIA_TCPIP,
        /// <summary>
        /// MEDIA_ALL is the implicit value 3, the next number after MEDIA_TCPIP.
        /// </summary>
        MEDIA_ALL
    }

    public enum RecordSendMethod
    {
        SEND_AUTOMATIC,
        SEND_MANUAL
    }

    public enum RecordSpecies
    {
        /// <summary>
        /// Explicit values 0 through 16; the RS_-prefixed members occupy 10 through 16.
        /// </summary>
        RECORD_STANDARD = 0,
        NIBP = 1,
        TEMPERATURE = 2,
        SPO2 = 3,
        HEIGHT = 4,
        WEIGHT = 5,
        CO2 = 6,
        RESTING_ECG = 7,
        STRESS_ECG = 8,
        SPIROMETRY = 9,
        RS_TEMPERATURE_PROBE = 10,
        RS_BATTERY = 11,
        RS_HOURS = 12,
        RS_TEMPERATURE_DOCK = 13,
        RS_PROBE_EXPIRATION = 14,
        RS_PATIENTMOTION_BED_SENSOR_EXPIRATION = 15,
        RS_PATIENTMOTION_CHAIR_SENSOR_EXPIRATION = 16
    }

    public enum RespExtStatus
    {
        /// <summary>
        /// RESPEXTSTATUS_NONE takes 0, so this list runs one higher than SpHBExtStatus and
        /// SpO2NumericExtStatus: BREATH_FOUND is 1 and VALUE_NOT_ACQUIRED is 12, while their
        /// PULSE_FOUND is 0 and VALUE_NOT_ACQUIRED is 11. An integer cast from one of those types
        /// into this one is therefore off by one.
        /// </summary>
        RESPEXTSTATUS_NONE,
        RESPEXTSTATUS_BREATH_FOUND,
        RESPEXTSTATUS_SEARCHING_FOR_BOARD,
        RESPEXTSTATUS_NO_PROBE,
        RESPEXTSTATUS_INCORRECT_PROBE,
        RESPEXTSTATUS_SEARCHING_FOR_BREATH,
        RESPEXTSTATUS_BAD_PROBE,
        RESPEXTSTATUS_PROBE_EXPIRED,
        RESPEXTSTATUS_NO_CABLE,
        RESPEXTSTATUS_INCORRECT_CABLE,
        RESPEXTSTATUS_BAD_CABLE,
        RESPEXTSTATUS_CABLE_EXPIRED,
        RESPEXTSTATUS_VALUE_NOT_ACQUIRED
    }

    public enum RespMethod
    {
        RESPMETHOD_NONE,
        RESPMETHOD_UNKNOWN,
        RESPMETHOD_MANUAL,
        RESPMETHOD_DEVICE,
        RESPMETHOD_REMOTE
    }

    public enum RespMode
    {
        RESPMODE_NONE,
        RESPMODE_UNKNOWN,
        /// <summary>
        /// Unlike the other mode enums that jump to 10, RESPMODE_ACOUSTIC keeps the implicit value
        /// 2.
        /// </summary>
        RESPMODE_ACOUSTIC
    }

    public enum RespSource
    {
        RESPSOURCE_NONE,
        RESPSOURCE_UNKNOWN,
        /// <summary>
        /// RESPIRATION is set to 10 and the members after it carry explicit values up to ECG at 14.
        /// </summary>
        RESPSOURCE_RESPIRATION = 10,
        RESPSOURCE_CO2 = 11,
        RESPSOURCE_PATIENTMOTION_BED_SENSOR = 12,
        RESPSOURCE_PATIENTMOTION_CHAIR_SENSOR = 13,
        RESPSOURCE_ECG = 14
    }

    public enum SessionSpecies
    {
        ECGTEST,
        ULTRARECORD,
        SPIROTEST,
        SS_VITALSRECORD,
        /// <summary>
        /// Values run 0 to 3 implicitly, then SS_TRENDRECORD is set to 5, so no member has the
        /// value 4.
        /// </summary>
        SS_TRENDRECORD = 5
    }

    public enum SpHBDisplayUnits
    {
        UNITS_GDL,
        UNITS_MMOLL
    }

    public enum SpHBExtStatus
    {
        HBES_PULSE_FOUND,
        HBES_SEARCHING_FOR_BOARD,
        HBES_NO_PROBE,
        HBES_INCORRECT_PROBE,
        HBES_SEARCHING_FOR_PULSE,
        HBES_BAD_PROBE,
        HBES_PROBE_EXPIRED,
        HBES_NO_CABLE,
        HBES_INCORRECT_CABLE,
        HBES_BAD_CABLE,
        HBES_CABLE_EXPIRED,
        HBES_VALUE_NOT_ACQUIRED
    }

    public enum SpHBMethod
    {
        HBMETHOD_NONE,
        HBMETHOD_UNKNOWN,
        HBMETHOD_MANUAL,
        HBMETHOD_DEVICE,
        HBMETHOD_REMOTE
    }

    public enum SpHBMode
    {
        HBMODE_NONE,
        HBMODE_UNKNOWN,
        HBMODE_ARTERIAL = 10,
        /// <summary>
        /// HBMODE_VENOUS follows the explicit 10 and so takes 11.
        /// </summary>
        HBMODE_VENOUS
    }

    public enum SpHBSource
    {
        HBSOURCE_NONE,
        HBSOURCE_UNKNOWN,
        HBSOURCE_MASIMO_MX = 10
    }

    public enum SpO2ExtStatus
    {
        /// <summary>
        /// This status list has eight members, 0 through 7, and does not line up with the
        /// twelve-member SpO2NumericExtStatus below.
        /// </summary>
        SPO2EXTSTATUS_NONE,
        SPO2_NOPROBE,
        SPO2_NOTAVAIL,
        SPO2_OUT_OF_TRACK,
        SPO2_BAD,
        SPO2_WAIT,
        SPO2_SENSOR_BAD,
        SPO2_FROZEN
    }

    public enum SpO2LocationModifiers
    {
        O2LOCATION_NONE,
        O2LOCATION_UNKNOWN,
        O2LOCATION_EAR,
        O2LOCATION_FINGER,
        O2LOCATION_TOE,
        O2LOCATION_FOREHEAD
    }

    public enum SpO2Method
    {
        SPO2METHOD_NONE,
        SPO2METHOD_UNKNOWN,
        SPO2METHOD_MANUAL,
        SPO2METHOD_DEVICE,
        SPO2METHOD_REMOTE
    }

    public enum SpO2MethodModifiers
    {
        O2METHOD_NONE,
        O2METHOD_UNKNOWN,
        O2METHOD_AEROSOL_HUMIDIFIED_MASK,
        O2METHOD_FACE_TENT,
        O2METHOD_MASK,
        O2METHOD_NASAL_CANNULA,
        O2METHOD_NON_REBREATHER,
        O2METHOD_PARTIAL_REBREATHER,
        O2METHOD_T_PIECE,
        O2METHOD_TRACHEOSTOMY_COLLAR,
        O2METHOD_VENTILATOR,
        O2METHOD_VENTURI_MASK,
        O2METHOD_ROOM_AIR,
        O2METHOD_OXYMIZER
    }

    public enum SpO2Mode
    {
        SPO2MODE_NONE,
        SPO2MODE_UNKNOWN
    }

    public enum SpO2Module
    {
        SPO2SOURCE_NONE,
        SPO2SOURCE_UNKNOWN,
        /// <summary>
        /// The first source after UNKNOWN is set to 10 and the rest follow implicitly, so the last
        /// member, SPO2SOURCE_NELLCOR, is 18.
        /// </summary>
        NONIN = 10,
        NELLCOR_MP205,
        NELLCOR_MP506,
        MASIMO_MS11,
        SPO2SOURCE_NELLCOR_NELL3,
        SPO2SOURCE_NELLCOR_NELL1,
        SPO2SOURCE_MASIMO_MS2011,
        SPO2SOURCE_MASIMO_MX,
        SPO2SOURCE_NELLCOR
    }

    public enum SpO2NumericExtStatus
    {
        /// <summary>
        /// Member for member this matches SpHBExtStatus, so the same integer names the same
        /// condition in both types.
        /// </summary>
        O2NUMES_PULSE_FOUND,
        O2NUMES_SEARCHING_FOR_BOARD,
        O2NUMES_NO_PROBE,
        O2NUMES_INCORRECT_PROBE,
        O2NUMES_SEARCHING_FOR_PULSE,
        O2NUMES_BAD_PROBE,
        O2NUMES_PROBE_EXPIRED,
        O2NUMES_NO_CABLE,
        O2NUMES_INCORRECT_CABLE,
        O2NUMES_BAD_CABLE,
        O2NUMES_CABLE_EXPIRED,
        O2NUMES_VALUE_NOT_ACQUIRED
    }

    public enum TempDisplayUnits
    {
        /// <summary>
        /// DEG_F is 0 and is therefore the default unit.
        /// </summary>
        DEG_F,
        DEG_C
    }

    public enum TempExtStatus
    {
        /// <summary>
        /// All 25 members are implicit, 0 through 24, so inserting a member anywhere shifts every
        /// value after it, along with any integers already stored or exchanged for them.
        /// </summary>
        TEMPEXTSTATUS_NONE,
        FINAL_POSITION,
        FINAL_OVER_TEMP,
        FINAL_OVER_TEMP_POSITION,
        FINAL_UNDER_TEMP,
        FINAL_UNDER_TEMP_POSITION,
        MONITOR_POSITION,
        MONITOR_OVER_TEMP,
        MONITOR_OVER_TEMP_POSITION,
        MONITOR_UNDER_TEMP,
        MONITOR_UNDER_TEMP_POSITION,
        TES_CRC_FAILURE,
        TES_COMM_FAILURE,
        TES_FINAL_UNADJUSTED,
        TES_BUTTON_RANGE_ERROR,
        TES_AMB_RANGE_ERROR,
        TES_ENTRY_RANGE_ERROR,
        TES_TT_RANGE_ERROR,
        TES_TT_SLOPE_RANGE_ERROR,
        TES_OUTPUT_RANGE_ERROR,
        TES_CAP_STABILITY_ERROR,
        TES_CAP_ENTRY_ERROR,
        TES_PREMATURE_BUTTON_PRESS,
        TES_CALIBRATION,
        TES_UNADJUSTED_NO_OFFSETS
    }

    public enum TempMethod
    {
        TEMPMETHOD_NONE,
        TEMPMETHOD_UNKNOWN,
        TEMPMETHOD_MANUAL,
        TEMPMETHOD_DEVICE,
        TEMPMETHOD_REMOTE,
        /// <summary>
        /// PREDICT is set to 10, and MONITOR, IR and the two calculation methods follow as 11, 12,
        /// 13 and 14.
        /// </summary>
        PREDICT = 10,
        MONITOR,
        IR,
        TEMPMETHOD_BRAUN_CALC,
        TEMPMETHOD_TECHNIQUE_COMPENSATION_CALC
    }

    public enum TempMode
    {
        TEMPMODE_NONE,
        TEMPMODE_UNKNOWN,
        /// <summary>
        /// ORAL is set to 10, and the following modes run through TYMPANIC at 15.
        /// </summary>
        ORAL = 10,
        RECTAL,
        PED_AXIL,
        CAL_KEY,
        ADULT_AXIL,
        TYMPANIC
    }

    public enum TempModule
    {
        TEMPMOD_NONE,
        TEMPMOD_UNKNOWN,
        /// <summary>
        /// The named modules take 10 through 14, after NONE and UNKNOWN at 0 and 1.
        /// </summary>
        SURETEMP_SW = 10,
        SURETEMP,
        SURETEMP_PLUS,
        BRAUN_PRO4000,
        TEMPMOD_BRAUN_PRO6000
    }

    public enum TempSureTempMode
    {
        SURETEMP_NONE,
        SURETEMP_UNKNOWN,
        SURETEMP_ORAL = 10,
        SURETEMP_ADULT_AXIL,
        SURETEMP_PED_AXIL,
        /// <summary>
        /// SURETEMP_LAST follows the three modes numbered from 10 and so is 13.
        /// </summary>
        SURETEMP_LAST
    }

    public enum TimeFormat
    {
        /// <summary>
        /// TF_LocalTime is 0 and is therefore the default format.
        /// </summary>
        TF_LocalTime,
        TF_UTC
    }

    public enum TrendTypes
    {
        /// <summary>
        /// Implicit values 0 through 4, with NONE and UNKNOWN first, as in the other enums.
        /// </summary>
        TT_NONE,
        TT_UNKNOWN,
        TT_TIMED_INTERVAL,
        TT_PHYSIOLOGIC_ALARM,
        TT_EPISODIC_READING
    }

    /// <summary>
    /// The Guid is the CLSID of the native object. FHidden is a type-library flag that hides the
    /// class from browsers. ClassInterfaceType.None means no class interface is generated, so
    /// callers go through IBMIConfig or WABMIConfig.
    /// </summary>
    [ComImport, Guid("5E97F905-6B21-441F-B9E0-18626A94E873"), TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public class WABMIConfigClass : IBMIConfig, WABMIConfig
    {
        /// <summary>
        /// The object parameter is marshaled as a VARIANT and marked Optional; the native side
        /// interprets it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x15)]
        public virtual extern void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        /// <summary>
        /// Takes a WASDKCommandID plus an optional VARIANT of parameters. Dispatch IDs must match
        /// the native type library, or late-bound callers reach the wrong member.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x16)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }

    [ComImport, TypeLibType(TypeLibTypeFlags.FHidden), Guid("41C1EBEC-C73E-4327-9F3B-86B7D709D3E6"), ClassInterface(ClassInterfaceType.None)]
    public class WABMIDataClass : IBMIData, WABMIData
    {
        /// <summary>
        /// Data classes use 0x15 through 0x19 for Request, Properties, GetParams, Execute and
        /// GetErrorData, the same layout as WABatteryDataClass, WAClinicianDataClass and
        /// WADatumClass's sibling data types.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x15)]
        public virtual extern void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        /// <summary>
        /// The returned interface pointer is wrapped in a runtime callable wrapper typed as
        /// ISDKConfig.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x16)]
        public virtual extern ISDKConfig Properties();
        /// <summary>
        /// Selects a parameter set by WASDKParamSetID and returns it as ISDKParams.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x17)]
        public virtual extern ISDKParams GetParams([In] WASDKParamSetID id);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x18)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        /// <summary>
        /// Takes an optional VARIANT and returns a WAErrorData interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x19)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }

    /// <summary>
    /// Same members and dispatch IDs as WABMIDataClass; only the CLSID and implemented interfaces
    /// differ.
    /// </summary>
    [ComImport, Guid("B4A1C953-E771-4C21-99B4-D47364A5E1FB"), TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public class WABatteryDataClass : IBatteryData, WABatteryData
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x15)]
        public virtual extern void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x16)]
        public virtual extern ISDKConfig Properties();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x17)]
        public virtual extern ISDKParams GetParams([In] WASDKParamSetID id);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x18)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x19)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }

    /// <summary>
    /// Same two-member Read/Execute layout as WABMIConfigClass, at the same dispatch IDs.
    /// </summary>
    [ComImport, Guid("56263FD5-FAD9-4AD6-9F6F-85961B5F5A0B"), TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public class WAClinicianConfigClass : IClinicianConfig, WAClinicianConfig
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x15)]
        public virtual extern void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x16)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }

    /// <summary>
    /// Same data-class layout as WABMIDataClass and WABatteryDataClass.
    /// </summary>
    [ComImport, Guid("E6A2F933-D715-4320-8932-7FF74C9EB4AC"), TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public class WAClinicianDataClass : IClinicianData, WAClinicianData
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x15)]
        public virtual extern void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x16)]
        public virtual extern ISDKConfig Properties();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x17)]
        public virtual extern ISDKParams GetParams([In] WASDKParamSetID id);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x18)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x19)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }

    [ComImport, Guid("F0C4030F-184F-4D92-ACE1-09CF54F6D2C5"), TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public class WAComponentsClass : IComponents, WAComponents
    {
        /// <summary>
        /// Returns the item as a bare IUnknown typed object. Casting it to a specific interface
        /// makes the runtime call QueryInterface, and the cast throws InvalidCastException if the
        /// object does not support that interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        [DispId(2)]
        public virtual extern object Item([In] WASDKObjectID id);
    }

    [ComImport, Guid("C6393D6C-EFBB-44BA-80A6-97AF341698CB"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public class WAConfigManagerClass : IConfigManager, WAConfigManager
    {
        /// <summary>
        /// A transport is addressed by the triple of protocol, transport type and key string; the
        /// key is passed as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        public virtual extern WAConfigElement GetTransport([In] WASDKProtocol sdkProtocol, [In] WASDKTransport sdkTransport, [In, MarshalAs(UnmanagedType.BStr)] string transportKey);
        /// <summary>
        /// Takes the same protocol, transport and key triple as GetTransport and returns a
        /// WAConfigElement.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern WAConfigElement AddTransport([In] WASDKProtocol sdkProtocol, [In] WASDKTransport sdkTransport, [In, MarshalAs(UnmanagedType.BStr)] string transportKey);
        /// <summary>
        /// Removes by the same triple and returns nothing, so any failure arrives as an exception
        /// from its HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void RemoveTransport([In] WASDKProtocol sdkProtocol, [In] WASDKTransport sdkTransport, [In, MarshalAs(UnmanagedType.BStr)] string transportKey);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern void Load();
        /// <summary>
        /// The file path is marshaled as a BSTR, unlike the parameterless Load above.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void LoadFile([In, MarshalAs(UnmanagedType.BStr)] string bszConfigFile);
        /// <summary>
        /// The single bool flag is passed to the native Save; its name couples saving with release.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void Save([In] bool bSaveAndRelease);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern void ReleaseConfig();
    }

    /// <summary>
    /// The only class here flagged FCanCreate. Constructing it with new asks COM to create the
    /// object by this CLSID, which throws COMException when that class is not registered.
    /// </summary>
    [ComImport, Guid("68ABACA1-017C-4738-AAB4-03B13DC751F7"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None)]
    public class WAConnectivityATLClass : IWAConnectivity, WAConnectivityATL
    {
        /// <summary>
        /// The path argument is an optional VARIANT rather than a BSTR, so any VARIANT-compatible
        /// value can be passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Connect([In, Optional, MarshalAs(UnmanagedType.Struct)] object varPathname);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void Disconnect();
        /// <summary>
        /// Returns the configuration manager through its WAConfigManager interface rather than as
        /// WAConfigManagerClass.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern WAConfigManager Configuration();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern WADevices GetDevices();
        /// <summary>
        /// Returns the native connected state as a managed bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern bool IsConnected();
    }

    [ComImport, Guid("34168B33-3AE2-4E22-84D7-8CADB7151361"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public class WADatumClass : IDatum, WADatum
    {
        /// <summary>
        /// Unlike WAComponentsClass.Item, which returns an untyped IUnknown object, this Item
        /// returns an interface already typed as ISDKData.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ISDKData Item([In] WASDKObjectID id);
    }
}
