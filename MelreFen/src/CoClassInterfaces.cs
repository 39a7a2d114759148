/*
 * Gives C# code creatable names for the component's COM classes, plus two interfaces that the
 * server returns from calls. The coclass interfaces declare no members of their own. Their
 * methods, properties and dispatch ids come from the interface each one extends. Where that base
 * interface is shown, as with IBMIConfig, IBMIData, IBatteryData and IClinicianConfig, the two
 * GUIDs are equal, so both names are views of one COM object. WAErrorData and WAConfigElement
 * carry no CoClass attribute, so "new" cannot be used on them and they can only be obtained from
 * other objects.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelreFen
{
    /// <summary>
    /// Coclass interfaces: each carries the GUID of its class's default interface, and CoClass
    /// names the class, so "new WAConnectivityATL()" creates WAConnectivityATLClass. A class with
    /// a source interface adds its _Event interface here, so handlers attach to the coclass
    /// interface with +=.
    /// </summary>
    [ComImport]
    [Guid("5178897C-B3C7-469C-A4C6-3E79399DB682")]
    [CoClass(typeof(WABMIConfigClass))]
    public interface WABMIConfig : IBMIConfig
    {
    }

    /// <summary>
    /// Carries the IBMIData GUID, so a cast from WABMIData to IBMIData reaches the same interface
    /// pointer.
    /// </summary>
    [ComImport]
    [Guid("76F04538-7AEF-47BC-9CD6-2A92C5E8AF14")]
    [CoClass(typeof(WABMIDataClass))]
    public interface WABMIData : IBMIData
    {
    }

    /// <summary>
    /// Adds nothing to IBatteryData, so any change to that interface's member order changes this
    /// type too.
    /// </summary>
    [ComImport]
    [Guid("487A7CED-2337-4B15-A469-01C40FA7C104")]
    [CoClass(typeof(WABatteryDataClass))]
    public interface WABatteryData : IBatteryData
    {
    }

    /// <summary>
    /// Configuration counterpart of the clinician data object below; both are created separately
    /// with "new".
    /// </summary>
    [ComImport]
    [Guid("1A1760BB-5BD2-4D72-AE87-19C69ABC5781")]
    [CoClass(typeof(WAClinicianConfigClass))]
    public interface WAClinicianConfig : IClinicianConfig
    {
    }

    [ComImport]
    [Guid("A80E6126-72C3-4612-A55A-66057D309DED")]
    [CoClass(typeof(WAClinicianDataClass))]
    public interface WAClinicianData : IClinicianData
    {
    }

    [ComImport]
    [Guid("D8C6C9B4-0295-4434-A245-30AD7B98BE84")]
    [CoClass(typeof(WAComponentsClass))]
    public interface WAComponents : IComponents
    {
    }

    /// <summary>
    /// Creating this with "new" starts a new instance of WAConfigManagerClass each time; nothing
    /// here shares one instance.
    /// </summary>
    [ComImport]
    [Guid("B0E60E54-C42E-4900-8A5C-461FD8E69820")]
    [CoClass(typeof(WAConfigManagerClass))]
    public interface WAConfigManager : IConfigManager
    {
    }

    /// <summary>
    /// The base interface breaks the I-plus-suffix pattern of the others, so keep this pairing by
    /// hand if names are renamed.
    /// </summary>
    [ComImport]
    [Guid("47136CA3-20FE-423D-A3E0-AED0E01A257D")]
    [CoClass(typeof(WAConnectivityATLClass))]
    public interface WAConnectivityATL : IWAConnectivity
    {
    }

    [ComImport]
    [Guid("38B06850-9AAE-448F-A1B7-B7B98C430DC5")]
    [CoClass(typeof(WADatumClass))]
    public interface WADatum : IDatum
    {
    }

    [ComImport]
    [Guid("873AE40A-ACEE-4F52-AF07-F342AEA158AC")]
    [CoClass(typeof(WADeviceCommandParamsClass))]
    public interface WADeviceCommandParams : IDeviceCommandParams
    {
    }

    [ComImport]
    [Guid("480ED7BE-8A46-40C7-B163-1A61D91D3048")]
    [CoClass(typeof(WADeviceConfigClass))]
    public interface WADeviceConfig : IDeviceConfig
    {
    }

    [ComImport]
    [Guid("709389AD-06F3-44CE-A991-5A80BF94B711")]
    [CoClass(typeof(WADeviceDataClass))]
    public interface WADeviceData : IDeviceData
    {
    }

    /// <summary>
    /// Besides IDevices, this takes the event interface, so device events can be subscribed with +=
    /// on the variable returned by "new WADevices()" with no separate cast.
    /// </summary>
    [ComImport]
    [Guid("D45A2074-C1E9-4D66-B1E4-D4C766074E5C")]
    [CoClass(typeof(WADevicesClass))]
    public interface WADevices : IDevices, _IDevicesEvents_Event
    {
    }

    /// <summary>
    /// A params object passed to the data objects' GetErrorData; its result comes back as
    /// WAErrorData, which has no class of its own.
    /// </summary>
    [ComImport]
    [Guid("8B3096C6-6D05-4890-A73A-AE947F81D414")]
    [CoClass(typeof(WAErrorDataParamsClass))]
    public interface WAErrorDataParams : IErrorDataParams
    {
    }

    [ComImport]
    [Guid("A112D85F-02E4-4061-B21A-104D464DB251")]
    [CoClass(typeof(WAHeightConfigClass))]
    public interface WAHeightConfig : IHeightConfig
    {
    }

    [ComImport]
    [Guid("C6970441-6318-4FA2-8CAA-6B86917BBB40")]
    [CoClass(typeof(WAHeightDataClass))]
    public interface WAHeightData : IHeightData
    {
    }

    [ComImport]
    [Guid("FE8FFC98-F055-45A1-8ACE-90E1585689ED")]
    [CoClass(typeof(WALocationClass))]
    public interface WALocation : ILocation
    {
    }

    [ComImport]
    [Guid("8DA21CE6-3589-4AC9-AD2B-C393F2352ABB")]
    [CoClass(typeof(WAModuleConfigClass))]
    public interface WAModuleConfig : IModuleConfig
    {
    }

    [ComImport]
    [Guid("D6CD438A-8863-4E52-BAE2-06437E56822B")]
    [CoClass(typeof(WAModuleDataClass))]
    public interface WAModuleData : IModuleData
    {
    }

    /// <summary>
    /// Parameter object for indexing modules; like the other Params wrappers, it is created by the
    /// caller and passed into calls as a VARIANT argument.
    /// </summary>
    [ComImport]
    [Guid("50ED434B-3E05-48E4-AD14-4A636F710348")]
    [CoClass(typeof(WAModuleIndexerParamsClass))]
    public interface WAModuleIndexerParams : IModuleIndexerParams
    {
    }

    [ComImport]
    [Guid("84F29C32-3366-4A50-9D34-A3910C510C1A")]
    [CoClass(typeof(WAModulesClass))]
    public interface WAModules : IModules
    {
    }

    [ComImport]
    [Guid("98C02F70-9EFD-4719-819E-54AAC5484D5E")]
    [CoClass(typeof(WANIBPConfigClass))]
    public interface WANIBPConfig : INIBPConfig
    {
    }

    [ComImport]
    [Guid("42511108-2F1B-48A4-ABAC-18A725F2F7FA")]
    [CoClass(typeof(WANIBPDataClass))]
    public interface WANIBPData : INIBPData
    {
    }

    [ComImport]
    [Guid("AB33AF75-5065-4084-9343-A1E761CA713F")]
    [CoClass(typeof(WAPainConfigClass))]
    public interface WAPainConfig : IPainConfig
    {
    }

    [ComImport]
    [Guid("FD38C42E-9655-42E2-A8F3-4726F990EF75")]
    [CoClass(typeof(WAPainDataClass))]
    public interface WAPainData : IPainData
    {
    }

    [ComImport]
    [Guid("6B727540-4CBC-4CC0-B66A-654F4DCB2261")]
    [CoClass(typeof(WAPatientConfigClass))]
    public interface WAPatientConfig : IPatientConfig
    {
    }

    [ComImport]
    [Guid("D263EC4E-FD05-46A9-8B33-2E36EBBFF0F2")]
    [CoClass(typeof(WAPatientDataClass))]
    public interface WAPatientData : IPatientData
    {
    }

    [ComImport]
    [Guid("AD6DB71F-9B84-414E-A882-8E37E951CFDD")]
    [CoClass(typeof(WARecordConfigClass))]
    public interface WARecordConfig : IRecordConfig
    {
    }

    [ComImport]
    [Guid("5E3B06AD-E432-469F-A2DA-8BFDC2FE5014")]
    [CoClass(typeof(WARecordDataClass))]
    public interface WARecordData : IRecordData
    {
    }

    /// <summary>
    /// Parameter object for indexing records, the record-side twin of WAModuleIndexerParams.
    /// </summary>
    [ComImport]
    [Guid("B22D165B-1508-4B01-8D7B-08B7F2F0EA3F")]
    [CoClass(typeof(WARecordIndexerParamsClass))]
    public interface WARecordIndexerParams : IRecordIndexerParams
    {
    }

    [ComImport]
    [Guid("20873D1A-6D3D-44FE-8250-6FB14AB065C2")]
    [CoClass(typeof(WARecordsClass))]
    public interface WARecords : IRecords
    {
    }

    [ComImport]
    [Guid("9806F1D4-F2AA-4B78-A4EE-A00846EC21C9")]
    [CoClass(typeof(WARespConfigClass))]
    public interface WARespConfig : IRespConfig
    {
    }

    [ComImport]
    [Guid("B1CD5C75-D7CE-4740-8250-6F2230F44B7A")]
    [CoClass(typeof(WARespDataClass))]
    public interface WARespData : IRespData
    {
    }

    /// <summary>
    /// Apart from WADevices, this is the only wrapper here that also takes an _Event interface, so
    /// WASessionData is the one other object whose events can be subscribed with +=.
    /// </summary>
    [ComImport]
    [Guid("E6652E34-E342-441A-9EEB-D0B58BAC0A31")]
    [CoClass(typeof(WASessionDataClass))]
    public interface WASessionData : ISessionData, _ISessionDataEvents_Event
    {
    }

    /// <summary>
    /// Parameter object for session memory; creatable like the other Params wrappers.
    /// </summary>
    [ComImport]
    [Guid("6768988F-E2AE-4DBB-BBCD-9A1285C50DC4")]
    [CoClass(typeof(WASessionMemoryParamsClass))]
    public interface WASessionMemoryParams : ISessionMemoryParams
    {
    }

    [ComImport]
    [Guid("B4CCD204-C9CA-40B7-9F0C-796980E72220")]
    [CoClass(typeof(WASpO2ConfigClass))]
    public interface WASpO2Config : ISpO2Config
    {
    }

    [ComImport]
    [Guid("2101C8CF-C69D-4E8F-ACDB-12FDB8A600B5")]
    [CoClass(typeof(WASpO2DataClass))]
    public interface WASpO2Data : ISpO2Data
    {
    }

    [ComImport]
    [Guid("159315B0-15A2-48A9-84B3-DA9A087962AC")]
    [CoClass(typeof(WATempConfigClass))]
    public interface WATempConfig : ITempConfig
    {
    }

    [ComImport]
    [Guid("A8F837E7-A335-4800-AE70-201AC1169298")]
    [CoClass(typeof(WATempDataClass))]
    public interface WATempData : ITempData
    {
    }

    [ComImport]
    [Guid("DE3D517C-D208-486F-A25C-A4C3DF3C6086")]
    [CoClass(typeof(WAWeightConfigClass))]
    public interface WAWeightConfig : IWeightConfig
    {
    }

    /// <summary>
    /// Last of the creatable wrappers; a new one needs its GUID, CoClass and base interface in
    /// matching pairs like the entries above.
    /// </summary>
    [ComImport]
    [Guid("E4661275-9113-4BA8-B007-20875C7C3440")]
    [CoClass(typeof(WAWeightDataClass))]
    public interface WAWeightData : IWeightData
    {
    }

    /// <summary>
    /// Error details of a data object, from GetErrorData. No class is registered for it; the
    /// server hands it out only as this interface.
    /// </summary>
    [ComImport]
    [Guid("9AF8E727-B09A-472B-AEDB-28AA6919F646")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface WAErrorData
    {
        /// <summary>
        /// The dispatch id on the property and on its getter must be the same, and must match the
        /// id the server gives this member, for late-bound callers to reach it.
        /// </summary>
        [DispId(1)]
        int ErrorCode
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Read-only like the other members: there is no setter, so the error details cannot be
        /// changed through this interface.
        /// </summary>
        [DispId(2)]
        int ErrClassID
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// The returned BSTR is turned into a managed string, and a null BSTR comes back as null,
        /// so check for null before using the text.
        /// </summary>
        [DispId(3)]
        string ErrorText
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Marshalled the same way as ErrorText, so it can be null too.
        /// </summary>
        [DispId(4)]
        string Description
        {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    /// <summary>
    /// One transport entry of the configuration manager, handed out as this interface only.
    /// </summary>
    [ComImport]
    [Guid("A7D0B00E-1084-43F9-83BE-66324BCD9F14")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface WAConfigElement
    {
    }
}
