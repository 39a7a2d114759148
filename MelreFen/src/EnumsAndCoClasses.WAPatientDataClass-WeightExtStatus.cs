/*
 * Declares the managed face of a COM component. The enums name its commands, objects, parameters,
 * transports, protocols and weight units. Each class is marked ComImport and has only extern
 * members, so creating one with new asks COM for the class whose ID is in its Guid attribute and
 * returns a runtime-callable wrapper. Every member call is then dispatched to that COM object
 * rather than run in C#. Enum arguments cross the boundary as plain integers, so the numbers, not
 * the names, are what the COM side receives.
 */
using System.Runtime.InteropServices;
using System;
namespace MelreFen
{
    
    /// <summary>
    /// Command codes handed to Execute on the data and config classes. The values are explicit and
    /// start at 3, and the COM object receives only the integer, so renumbering a member changes
    /// which command it is asked to run. No member is 0, so default(WASDKCommandID) names none of
    /// them.
    /// </summary>
    public enum WASDKCommandID
    {
        
        WA_SessionEraseAllCommandID = 3,
        
        WA_DeviceResetDeviceCommandID = 4,
        
        WA_DeviceSetTimeCommandID = 5,
    }
    
    /// <summary>
    /// Object identifiers numbered 1 through 40 without gaps. In this file WARecordsClass.Item is
    /// the only member that takes one. Most names come in adjacent Data/Config pairs, for example
    /// WA_RespDataID 27 and WA_RespConfigID 28. No member is 0, so an uninitialised field of this
    /// type names none of them.
    /// </summary>
    public enum WASDKObjectID
    {
        
        WA_BatteryDataID = 1,
        
        WA_BatteryConfigID = 2,
        
        WA_BMIDataID = 3,
        
        WA_BMIConfigID = 4,
        
        WA_ClinicianDataID = 5,
        
        WA_ClinicianConfigID = 6,
        
        WA_DeviceDataID = 7,
        
        WA_DeviceConfigID = 8,
        
        /// <summary>
        /// Has no Config partner. From here the Data members fall on even values until the unpaired
        /// run at 14 to 16 turns them back to odd. Because parity flips like this, code must not
        /// tell Data from Config by whether the value is odd.
        /// </summary>
        WA_ErrorDataID = 9,
        
        WA_HeightDataID = 10,
        
        WA_HeightConfigID = 11,
        
        WA_ModuleDataID = 12,
        
        WA_ModuleConfigID = 13,
        
        WA_NetworkConfigID = 14,
        
        WA_LocationID = 15,
        
        WA_NetworkWiFiConfigID = 16,
        
        WA_NIBPDataID = 17,
        
        WA_NIBPConfigID = 18,
        
        WA_PainDataID = 19,
        
        WA_PainConfigID = 20,
        
        WA_PatientDataID = 21,
        
        WA_PatientConfigID = 22,
        
        WA_PrinterDataID = 23,
        
        WA_PrinterConfigID = 24,
        
        WA_RecordDataID = 25,
        
        WA_RecordConfigID = 26,
        
        WA_RespDataID = 27,
        
        WA_RespConfigID = 28,
        
        WA_SessionDataID = 29,
        
        WA_SessionConfigID = 30,
        
        WA_SpO2DataID = 31,
        
        WA_SpO2ConfigID = 32,
        
        WA_TempDataID = 33,
        
        WA_TempConfigID = 34,
        
        /// <summary>
        /// Also unpaired, which shifts WA_WeightDataID onto the even value 36 and WA_WeightConfigID
        /// onto 37.
        /// </summary>
        WA_UIConfigID = 35,
        
        WA_WeightDataID = 36,
        
        WA_WeightConfigID = 37,
        
        /// <summary>
        /// Sits far from WA_LocationID 15, so a Config ID is not always its Data ID plus one: 15 +
        /// 1 is WA_NetworkWiFiConfigID, not this member.
        /// </summary>
        WA_LocationConfigID = 38,
        
        WA_SpHBConfigID = 39,
        
        /// <summary>
        /// The highest value, so a loop from 1 to 40 inclusive visits each member exactly once.
        /// </summary>
        WA_VitalsRecordID = 40,
    }
    
    /// <summary>
    /// Parameter keys whose integers repeat: 0 is used five times and 1 three times. A value means
    /// something only within the group of members sharing a name prefix. Equal values are equal
    /// enums, so DeviceCommandSpeciesParam == ErrorDataClassIDParam is true. A switch cannot hold
    /// both as case labels, since that is a duplicate constant and will not compile. Enum.ToString
    /// on 0 returns one of the five names, not necessarily the one the caller used.
    /// </summary>
    public enum WASDKParamID
    {
        
        /// <summary>
        /// With DeviceCommandArgParam these form the two-key group 0 and 1 whose prefix matches
        /// WA_DeviceCommandParamsID.
        /// </summary>
        DeviceCommandSpeciesParam = 0,
        
        DeviceCommandArgParam = 1,

        /// <summary>
        /// The only group with three keys, 0 to 2. ErrorDataExtStatusParam is the single member
        /// with value 2, so it is the one key here that never collides with another group.
        /// </summary>
        ErrorDataClassIDParam = 0,
        
        ErrorDataSourceParam = 1,
        
        ErrorDataExtStatusParam = 2,
        
        /// <summary>
        /// The ModuleIndexer and RecordIndexer groups each have only key 0, the same integer as
        /// every other group's first key.
        /// </summary>
        ModuleIndexerSpeciesParam = 0,
        
        /// <summary>
        /// Set and Get on WARecordIndexerParamsClass accept any WASDKParamID, so the compiler does
        /// not stop a caller from passing a key from another group. Passing
        /// SessionMemorySpeciesParam here sends the same 0 as this member.
        /// </summary>
        RecordIndexerSpeciesParam = 0,
        
        /// <summary>
        /// With SessionMemoryIndexParam these keys, 0 and 1, are what
        /// WASessionMemoryParamsClass.Set and Get receive. Passing DeviceCommandArgParam instead
        /// would send the same 1 as the index key.
        /// </summary>
        SessionMemorySpeciesParam = 0,
        
        SessionMemoryIndexParam = 1,
    }
    
    /// <summary>
    /// Selects which parameter set GetParams returns, using values 1 to 6.
    /// WA_NetworkTransportParamsID 4 has no WASDKParamID group with a matching prefix. There is no
    /// 0 member, so default(WASDKParamSetID) is a value none of the names cover.
    /// </summary>
    public enum WASDKParamSetID
    {
        
        WA_DeviceCommandParamsID = 1,
        
        WA_ErrorDataParamsID = 2,
        
        WA_ModuleIndexerParamsID = 3,
        
        WA_NetworkTransportParamsID = 4,

        WA_RecordIndexerParamsID = 5,
        
        WA_SessionMemoryParamsID = 6,
    }

    /// <summary>
    /// ComImport with the Guid below makes new WAPatientDataClass() create that COM class. The
    /// extern members have no managed bodies, and InternalCall routes each call to the COM object
    /// through the interfaces the class lists. This class carries the five members with DispIds 21
    /// to 25 that recur on every data class in this file.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("E814006D-095C-4BAA-9F0E-818E15CD0A0D")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WAPatientDataClass : IPatientData, WAPatientData
    {
        
        /// <summary>
        /// The argument is marshalled as a VARIANT and marked Optional, so any boxed value or COM
        /// object can be passed. The COM object decides what it accepts.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Request([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        /// <summary>
        /// Returns an unmanaged interface pointer that the runtime wraps as ISDKConfig. The wrapper
        /// keeps the COM object alive until it is released or collected.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKConfig Properties();
        
        /// <summary>
        /// The WASDKParamSetID goes across as its integer, so passing WA_SessionMemoryParamsID
        /// sends 6. The result is wrapped as ISDKParams.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(23)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKParams GetParams([System.Runtime.InteropServices.In()] WASDKParamSetID id);
        
        /// <summary>
        /// Takes a command code and an optional VARIANT argument. On data classes Execute is DispId
        /// 24, while on the config classes it is DispId 22.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(24)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);

        /// <summary>
        /// Returns error details wrapped as the WAErrorData interface. Its optional VARIANT
        /// argument is marshalled the same way as in Request.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern WAErrorData GetErrorData([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);
    }

    /// <summary>
    /// Config classes expose only Read and Execute. Their DispIds 21 and 22 overlap the data
    /// classes' Request and Properties, so a late-bound call that picks a member by DispId must
    /// know which kind of class it holds.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("A61577C9-0741-4BB2-A782-E18E9FA6A955")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WARecordConfigClass : IRecordConfig, WARecordConfig
    {
        
        /// <summary>
        /// DispId 21, the same ID that Request has on a data class. A dispatch call by ID 21
        /// reaches Read here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Read([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        /// <summary>
        /// DispId 22 reaches Execute on this class, but the same ID reaches Properties on a data
        /// class.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);
    }

    /// <summary>
    /// Same five-member layout and DispIds as WAPatientDataClass, but created from a different
    /// class ID.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("1EBFD342-9340-4D83-8E56-E14F43F58C7F")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WARecordDataClass : IRecordData, WARecordData
    {
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Request([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKConfig Properties();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(23)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKParams GetParams([System.Runtime.InteropServices.In()] WASDKParamSetID id);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(24)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);

        /// <summary>
        /// Returns a WAErrorData wrapper like the other data classes do. Here it is for the COM
        /// object created from this class's Guid.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern WAErrorData GetErrorData([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);
    }

    /// <summary>
    /// A value store keyed by WASDKParamID. Set is DispId 20 and Get is DispId 21, and whether a
    /// key is valid is decided on the COM side, not by the enum.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("E27360CE-AF12-4C89-9D33-89DE64FA3BAF")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WARecordIndexerParamsClass : IRecordIndexerParams, WARecordIndexerParams
    {
        
        /// <summary>
        /// newVal is marshalled as a VARIANT whose type follows the boxed .NET type: a boxed int
        /// and a boxed short arrive as different VARIANT types.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(20)]
        public virtual extern void Set([System.Runtime.InteropServices.In()] WASDKParamID id, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object newVal);
        
        /// <summary>
        /// Returns the VARIANT converted back to a boxed .NET value. A direct cast such as (int)
        /// must name the exact boxed type or it throws InvalidCastException, while Convert.ToInt32
        /// tolerates other numeric types.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object Get([System.Runtime.InteropServices.In()] WASDKParamID id);
    }

    /// <summary>
    /// A lookup object with a single member, Item, at DispId 2.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("58309A9D-5A59-46E3-9192-96B5A4F2E86C")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WARecordsClass : IRecords, WARecords
    {
        
        /// <summary>
        /// Takes a WASDKObjectID and returns the matching record as a WARecordData wrapper. For
        /// example, WA_RecordDataID is passed as 25.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern WARecordData Item([System.Runtime.InteropServices.In()] WASDKObjectID id);
    }

    /// <summary>
    /// Config-class layout, with Read at DispId 21 and Execute at DispId 22.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("07729662-4C72-4681-B4E5-43E75CA2E127")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WARespConfigClass : IRespConfig, WARespConfig
    {
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Read([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);
    }
    
    /// <summary>
    /// Data-class layout, with DispIds 21 to 25 and no reading properties of its own.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("0F52E35F-0219-4B5C-AC26-1D423268AE6B")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WARespDataClass : IRespData, WARespData
    {
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Request([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKConfig Properties();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(23)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKParams GetParams([System.Runtime.InteropServices.In()] WASDKParamSetID id);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(24)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern WAErrorData GetErrorData([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);
    }

    /// <summary>
    /// The only class here that raises events. ComSourceInterfaces takes a string of
    /// source-interface names, each ending in a null character, with the list closed by an extra
    /// null. That is why the name is followed by two null characters.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("AF348526-B789-4F56-B6A4-FC5DC007F272")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    [System.Runtime.InteropServices.ComSourceInterfaces("MelreFen._ISessionDataEvents\0\0")]
    public class WASessionDataClass : ISessionData, WASessionData, _ISessionDataEvents_Event
    {
        
        /// <summary>
        /// Data-class Request at DispId 21, marshalled exactly as on WAPatientDataClass.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Request([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKConfig Properties();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(23)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKParams GetParams([System.Runtime.InteropServices.In()] WASDKParamSetID id);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(24)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern WAErrorData GetErrorData([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);

        /// <summary>
        /// DispId 13 lies outside the 21 to 25 block shared with the other data classes. It returns
        /// the count as a plain int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        public virtual extern int GetCount();

        /// <summary>
        /// An extern event. Adding or removing a handler goes through _ISessionDataEvents_Event,
        /// which connects or disconnects this wrapper to the COM object's event source. With no
        /// handler attached, no connection is made.
        /// </summary>
        public virtual extern event _ISessionDataEvents_DataArrivalEventHandler DataArrival;
    }

    /// <summary>
    /// Same Set/Get pair and DispIds 20 and 21 as WARecordIndexerParamsClass, but a different COM
    /// class ID.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("2180D2F0-D6A0-450B-BA2B-43A7C6A26E4F")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WASessionMemoryParamsClass : ISessionMemoryParams, WASessionMemoryParams
    {
        /// <summary>
        /// The WASDKParamID goes across as its integer, so SessionMemoryIndexParam sends 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(20)]
        public virtual extern void Set([System.Runtime.InteropServices.In()] WASDKParamID id, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object newVal);
        
        /// <summary>
        /// Returns a boxed value from a VARIANT. The unboxing rules described for
        /// WARecordIndexerParamsClass.Get apply here too.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object Get([System.Runtime.InteropServices.In()] WASDKParamID id);
    }

    /// <summary>
    /// Config-class layout: Read and Execute only.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("F5DF9EA2-BC07-4681-8994-285BE3CA753C")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WASpO2ConfigClass : ISpO2Config, WASpO2Config
    {
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Read([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);
    }
    
    /// <summary>
    /// Adds three read-only properties, at DispIds 1 to 3, to the five common data-class members.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("AB12D65E-80B5-4C35-9FB2-A54D984B762D")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WASpO2DataClass : ISpO2Data, WASpO2Data
    {
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Request([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKConfig Properties();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(23)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKParams GetParams([System.Runtime.InteropServices.In()] WASDKParamSetID id);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(24)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern WAErrorData GetErrorData([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);

        /// <summary>
        /// The DispId appears on both the property and its getter, so late-bound and early-bound
        /// access reach the same member. There is no setter.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        public virtual extern DataStatus Status
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1)]
            get;
        }

        /// <summary>
        /// Read-only int at DispId 2. Each read is a call into the COM object.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        public virtual extern int HR
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(2)]
            get;
        }

        /// <summary>
        /// Read-only int at DispId 3, fetched from the COM object on each access.
        /// </summary>
        [System.Runtime.InteropServices.DispId(3)]
        public virtual extern int Sat
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(3)]
            get;
        }
    }

    /// <summary>
    /// Config-class layout, with Read at DispId 21 and Execute at DispId 22.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("919D0008-6DF2-420B-864F-A1D37F402E8A")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WATempConfigClass : ITempConfig, WATempConfig
    {
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Read([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);
    }

    /// <summary>
    /// Adds Status and TEMPERATURE, at DispIds 1 and 2, to the five common data-class members.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("BEB3499B-36C9-4978-951F-E66CEFF3F5AD")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WATempDataClass : ITempData, WATempData
    {
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Request([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKConfig Properties();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(23)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKParams GetParams([System.Runtime.InteropServices.In()] WASDKParamSetID id);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(24)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern WAErrorData GetErrorData([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);

        /// <summary>
        /// Same DispId 1 and the same DataStatus type as on WASpO2DataClass.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        public virtual extern DataStatus Status
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1)]
            get;
        }

        /// <summary>
        /// A single-precision float, which holds about seven significant digits. Widening it to
        /// double does not add precision.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        public virtual extern float TEMPERATURE
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(2)]
            get;
        }
    }

    /// <summary>
    /// Config-class layout: Read and Execute only.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("DBE1BD2C-5B41-4FDD-9432-FCE867E63B5F")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WAWeightConfigClass : IWeightConfig, WAWeightConfig
    {
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Read([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);
    }
    
    /// <summary>
    /// Declares only the five common data-class members and no reading properties, unlike
    /// WASpO2DataClass and WATempDataClass.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("F35D8491-62DA-4B20-B11D-1F7348A452A8")]
    [System.Runtime.InteropServices.TypeLibType(16)]
    [System.Runtime.InteropServices.ClassInterface(((short)(0)))]
    public class WAWeightDataClass : IWeightData, WAWeightData
    {
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void Request([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParamSet);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKConfig Properties();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(23)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ISDKParams GetParams([System.Runtime.InteropServices.In()] WASDKParamSetID id);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(24)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] WASDKCommandID commandID, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern WAErrorData GetErrorData([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.Optional()] object pParams);
    }
    
    /// <summary>
    /// Two protocol values. WACP_PROTOCOL is 0 and so is also the default value of the type.
    /// </summary>
    public enum WASDKProtocol
    {
        
        WACP_PROTOCOL = 0,
        
        EXCHANGE_PROTOCOL = 1,
    }
    
    /// <summary>
    /// Transport kinds numbered 0 to 4. SDK_TRANSPORT_MAX is 5, one past the last transport, so it
    /// equals the number of members before it. A loop from 0 while less than SDK_TRANSPORT_MAX
    /// visits each transport once.
    /// </summary>
    public enum WASDKTransport
    {
        
        TCPIP_TRANSPORT = 0,
        
        USB_TRANSPORT = 1,
        
        RS232_TRANSPORT = 2,
        
        VC_TRANSPORT = 3,
        
        BLUETOOTH_TRANSPORT = 4,
        
        SDK_TRANSPORT_MAX = 5,
    }

    /// <summary>
    /// UNITS_LBS is 0, so a WeightDisplayUnits field that is never assigned reads as UNITS_LBS.
    /// </summary>
    public enum WeightDisplayUnits
    {
        
        UNITS_LBS = 0,
        
        UNITS_KG = 1,
    }

    /// <summary>
    /// There is no Flags attribute, so the values are not meant to be combined. ToString on 3
    /// prints "3" rather than two names.
    /// </summary>
    public enum WeightExtStatus
    {
        
        /// <summary>
        /// 0 is the default, so an unassigned WeightExtStatus reads as WEIGHTEXTSTATUS_NONE.
        /// </summary>
        WEIGHTEXTSTATUS_NONE = 0,
        
        WES_OVER_CAPACITY = 1,
        
        WES_ANALOG_ERROR = 2,
    }
}
