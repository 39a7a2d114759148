/*
 * Declares managed views of COM interfaces so .NET code can call an unmanaged component through
 * interface pointers, with each call forwarded by the runtime rather than run from a managed body.
 * Three base contracts carry the shared shape. ISDKParams gets and sets values by WASDKParamID,
 * and ISDKConfig reads and runs commands. ISDKData requests data, hands out its ISDKConfig through
 * Properties and its ISDKParams through GetParams, runs commands and returns error data. Each
 * derived interface repeats its base's members first, in the base's order, and only then adds its
 * own, because the runtime builds a COM vtable only from members declared directly on that C#
 * interface. IRecords and the numeric-data and modifier interfaces stand alone, exposing read-only
 * members plus, except IRecords, GetErrorData.
 */
namespace MelreFen {
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System;
    
    
    /// <summary>
    /// IRecordIndexerParams Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("B22D165B-1508-4B01-8D7B-08B7F2F0EA3F")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface IRecordIndexerParams : ISDKParams {
        
        /// <summary>
        /// Takes the first custom vtable slot, after the IUnknown and IDispatch slots, matching
        /// ISDKParams.Set. The repeated declaration is what gives this interface that slot, since
        /// inherited managed members are not carried into the COM vtable. UnmanagedType.Struct on
        /// an object parameter marshals it as a VARIANT, so newVal can be any value a VARIANT can
        /// hold.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        void Set([System.Runtime.InteropServices.InAttribute()] WASDKParamID id, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object newVal) ;
        
        /// <summary>
        /// Must stay second, after Set, to line up with ISDKParams.Get; swapping the two would send
        /// a call to Get into the Set slot. The VARIANT result comes back as a boxed managed value,
        /// which callers cast or convert themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object Get([System.Runtime.InteropServices.InAttribute()] WASDKParamID id) ;
    }
    
    /// <summary>
    /// IRecords Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("20873D1A-6D3D-44FE-8250-6FB14AB065C2")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface IRecords {
        
        /// <summary>
        /// The only member, so it holds the first custom slot. Looks up one record by WASDKObjectID
        /// and returns an interface pointer wrapped for managed use. DispId 2 serves late-bound
        /// callers and has no bearing on the slot position.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        WARecordData Item([System.Runtime.InteropServices.InAttribute()] WASDKObjectID id) ;
    }
    
    /// <summary>
    /// IRespConfig Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("9806F1D4-F2AA-4B78-A4EE-A00846EC21C9")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface IRespConfig : ISDKConfig {
        
        /// <summary>
        /// Read and Execute repeat ISDKConfig in the same order and with the same DispIds, 21 and
        /// 22, so early-bound and late-bound calls reach the same native members. OptionalAttribute
        /// lets callers leave pParamSet out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void Read([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParamSet) ;
        
        /// <summary>
        /// commandID selects the action. pParams travels as a VARIANT and may be omitted by the
        /// caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        void Execute([System.Runtime.InteropServices.InAttribute()] WASDKCommandID commandID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
    }
    
    /// <summary>
    /// IRespData Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("B1CD5C75-D7CE-4740-8250-6F2230F44B7A")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface IRespData : ISDKData {
        
        /// <summary>
        /// The first of five members copied from ISDKData in the same order, Request through
        /// GetErrorData. Reordering them, or inserting a member among them, would shift every later
        /// vtable slot and route calls to the wrong native method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void Request([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParamSet) ;
        
        /// <summary>
        /// Returns the configuration object typed only as ISDKConfig. A caller wanting IRespConfig
        /// casts it, which makes the runtime query the COM object for that GUID and throw
        /// InvalidCastException if the object does not answer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ISDKConfig Properties() ;
        
        /// <summary>
        /// WASDKParamSetID chooses which parameter object comes back, typed as ISDKParams. Casting
        /// it to IRecordIndexerParams or ISessionMemoryParams queries the object for those GUIDs in
        /// the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ISDKParams GetParams([System.Runtime.InteropServices.InAttribute()] WASDKParamSetID id) ;
        
        /// <summary>
        /// Execute has DispId 24 here, as on ISDKData, but 22 on the ISDKConfig family, so the two
        /// families cannot be driven by one shared DispId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        void Execute([System.Runtime.InteropServices.InAttribute()] WASDKCommandID commandID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
        
        /// <summary>
        /// The last repeated base member. DispId 25 recurs on every data, numeric and modifier
        /// interface here, so late-bound code can fetch error data by that one id from any of them.
        /// The optional pParams is marshaled as a VARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        WAErrorData GetErrorData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
    }
    
    /// <summary>
    /// IRespNumericData Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("3BBFB2F0-6B7D-42E4-8AF5-769912E97631")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface IRespNumericData {
        
        /// <summary>
        /// A C# indexer has no name of its own, so IndexerName publishes it as STime, the
        /// parameterized property that COM sees. Callers write data[format], and the TimeFormat
        /// argument is passed through to the component. The returned COM date is marshaled into
        /// System.DateTime.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("STime")]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        System.DateTime this[TimeFormat Format] {
            // Has no body: InternalCall on a ComImport interface means the runtime routes the call
            // to the COM object.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        /// <summary>
        /// Every property here is read-only. Vtable slots follow declaration order, so inserting a
        /// member anywhere shifts the slot of each member after it, whatever DispIds they carry.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        DataStatus Status {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        
        /// <summary>
        /// ExtStatus, Source, Mode and Method return enums marshaled as their integer values. A
        /// value with no named member in the enum still arrives as an unnamed value rather than
        /// failing.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        RespExtStatus ExtStatus {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
        }
        
        /// <summary>
        /// DispId 4 sits on the same member, Source, on ISpHBNumericData, which keeps late-bound
        /// access alike across the two interfaces.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        RespSource Source {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        RespMode Mode {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        RespMethod Method {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(6)]
            get;
        }
        
        /// <summary>
        /// INumeric properties return interface pointers, not plain numbers. Each read is a call
        /// into the component that yields a managed wrapper around the returned pointer.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        INumeric Respiration {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(7)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Confidence has DispId 8 here but 9 on ISpHBNumericData, so late-bound code must use the
        /// id of the interface it actually holds.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        INumeric Confidence {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(8)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        INumeric BreathToBreathTime {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(9)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// The last property; a member inserted before it would move its slot and that of
        /// GetErrorData.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        INumeric ElapsedTimeSinceLast {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(10)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Jumps to DispId 25, leaving 11 to 24 unused on this interface, so it shares the id used
        /// by the data interfaces. Its vtable slot is still the eleventh custom one, because slots
        /// follow declaration order and not DispId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        WAErrorData GetErrorData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
    }
    
    /// <summary>
    /// ISDKConfig Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("A29B86C6-77FB-4B60-AA90-4DF620178708")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface ISDKConfig {
        
        /// <summary>
        /// The base configuration contract. Each derived config interface repeats Read and then
        /// Execute, so both must keep these positions. pParamSet may be omitted.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void Read([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParamSet) ;
        
        /// <summary>
        /// DispId 22 here against 24 on ISDKData.Execute; the ids are fixed per interface, not per
        /// method name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        void Execute([System.Runtime.InteropServices.InAttribute()] WASDKCommandID commandID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
    }
    
    /// <summary>
    /// ISDKData Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("8009F19B-84DF-425C-AA47-F78179D3487E")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface ISDKData {
        
        /// <summary>
        /// Head of the base data contract that IRespData, ISessionData and ISpO2Data repeat member
        /// for member. Request takes an optional VARIANT parameter set.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void Request([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParamSet) ;
        
        /// <summary>
        /// Properties and GetParams link a data object to the config and params contracts. Both
        /// return base interface pointers, which callers cast to the specific interface they need.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ISDKConfig Properties() ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ISDKParams GetParams([System.Runtime.InteropServices.InAttribute()] WASDKParamSetID id) ;
        
        /// <summary>
        /// Execute at DispId 24 and GetErrorData at 25 must keep the same ids on every interface
        /// that repeats them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        void Execute([System.Runtime.InteropServices.InAttribute()] WASDKCommandID commandID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        WAErrorData GetErrorData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
    }
    
    /// <summary>
    /// ISDKParams Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("D7FB4314-70A9-409B-A861-95F7136CE3EF")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface ISDKParams {
        
        /// <summary>
        /// The base parameter contract: Set writes a VARIANT under a WASDKParamID and Get reads one
        /// back. Here they sit at DispIds 20 and 21, one below Read and Request on the other base
        /// contracts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        void Set([System.Runtime.InteropServices.InAttribute()] WASDKParamID id, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object newVal) ;
        
        /// <summary>
        /// No member here uses PreserveSig, so a failing HRESULT, for example for an id the
        /// component rejects, surfaces as a managed exception instead of a null or default result.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object Get([System.Runtime.InteropServices.InAttribute()] WASDKParamID id) ;
    }
    
    /// <summary>
    /// ISessionData Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("E6652E34-E342-441A-9EEB-D0B58BAC0A31")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface ISessionData : ISDKData {
        
        /// <summary>
        /// Repeats ISDKData's five members first, so GetCount, declared last, takes the sixth
        /// custom slot. Placing GetCount earlier would misroute every base call that follows it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void Request([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParamSet) ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ISDKConfig Properties() ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ISDKParams GetParams([System.Runtime.InteropServices.InAttribute()] WASDKParamSetID id) ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        void Execute([System.Runtime.InteropServices.InAttribute()] WASDKCommandID commandID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        WAErrorData GetErrorData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
        
        /// <summary>
        /// Carries DispId 13, outside the 21 to 25 run of the base members, and returns a plain
        /// int. A failure surfaces as an exception, so a returned zero is a real count from the
        /// component.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        int GetCount() ;
    }
    
    /// <summary>
    /// ISessionMemoryParams Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("6768988F-E2AE-4DBB-BBCD-9A1285C50DC4")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface ISessionMemoryParams : ISDKParams {
        
        /// <summary>
        /// Has the same repeated members and DispIds as IRecordIndexerParams; only the GUID tells
        /// the two apart. A cast from ISDKParams to either one succeeds only if the COM object
        /// answers that GUID.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        void Set([System.Runtime.InteropServices.InAttribute()] WASDKParamID id, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object newVal) ;
        
        /// <summary>
        /// Mirrors ISDKParams.Get at DispId 21 and must stay second.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object Get([System.Runtime.InteropServices.InAttribute()] WASDKParamID id) ;
    }
    
    /// <summary>
    /// ISpHBConfig Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("1694DE6D-2568-4DAE-BD38-A22690C1A2C0")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface ISpHBConfig : ISDKConfig {
        
        /// <summary>
        /// Read and Execute are repeated from ISDKConfig so that DisplayUnits lands in the third
        /// custom slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void Read([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParamSet) ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        void Execute([System.Runtime.InteropServices.InAttribute()] WASDKCommandID commandID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
        
        /// <summary>
        /// Reuses DispId 1, which is free on this interface because Read and Execute use 21 and 22.
        /// It is read-only and returns an enum that arrives as its integer value.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        SpHBDisplayUnits DisplayUnits {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
    }
    
    /// <summary>
    /// ISpHBNumericData Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("FF8EA58A-40F8-4B58-9257-861F32EFF3DE")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface ISpHBNumericData {
        
        /// <summary>
        /// The same STime indexer as IRespNumericData, keyed by TimeFormat and published under the
        /// name STime for COM callers.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("STime")]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        System.DateTime this[TimeFormat Format] {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        /// <summary>
        /// Status keeps DispId 2 and the shared DataStatus type, while ExtStatus, Source, Mode and
        /// Method below use their own SpHB enum types.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        DataStatus Status {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        SpHBExtStatus ExtStatus {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        SpHBSource Source {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        SpHBMode Mode {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        SpHBMethod Method {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(6)]
            get;
        }
        
        /// <summary>
        /// tHB and tHBmmol_L are separate INumeric properties at DispIds 7 and 8. Nothing here
        /// converts one to the other, so each is a call of its own.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        INumeric tHB {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(7)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        INumeric tHBmmol_L {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(8)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Confidence sits at DispId 9 here but 8 on IRespNumericData.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        INumeric Confidence {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(9)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// GetErrorData again at DispId 25, in the tenth custom slot after the nine properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        WAErrorData GetErrorData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
    }
    
    /// <summary>
    /// ISpO2Config Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("B4CCD204-C9CA-40B7-9F0C-796980E72220")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface ISpO2Config : ISDKConfig {
        
        /// <summary>
        /// Adds nothing beyond the repeated ISDKConfig members. Its own GUID is what lets a cast
        /// from ISDKConfig confirm that the object supports this interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void Read([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParamSet) ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        void Execute([System.Runtime.InteropServices.InAttribute()] WASDKCommandID commandID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
    }
    
    /// <summary>
    /// ISpO2Data Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("2101C8CF-C69D-4E8F-ACDB-12FDB8A600B5")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface ISpO2Data : ISDKData {
        
        /// <summary>
        /// Five ISDKData members come first, then Status, HR and Sat. Those three have DispIds 1 to
        /// 3, lower than the base ids, yet still take slots six to eight, because vtable order
        /// follows declaration and not DispId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void Request([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParamSet) ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ISDKConfig Properties() ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ISDKParams GetParams([System.Runtime.InteropServices.InAttribute()] WASDKParamSetID id) ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        void Execute([System.Runtime.InteropServices.InAttribute()] WASDKCommandID commandID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        WAErrorData GetErrorData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
        /// <summary>
        /// Status of the reading latched by the last Request, its pulse rate and its saturation in
        /// percent.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        DataStatus Status {
            // Each getter is a call into the component; a failing HRESULT surfaces as an
            // exception.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        /// <summary>
        /// Unlike the INumeric values on the numeric-data interfaces, HR and Sat come back as plain
        /// ints.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        int HR {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        /// <summary>
        /// Sat is declared last; a member added before it would move its slot.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        int Sat {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
        }
    }
    
    /// <summary>
    /// ISpO2DataModifiers Interface
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("4E88863E-EB7D-472A-A9E9-C85400839D5A")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(4288)]
    public interface ISpO2DataModifiers {
        
        /// <summary>
        /// Returns an ISpO2NumericData pointer, so a caller reaches the numeric reading through
        /// this property rather than from values held on this interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        ISpO2NumericData SpO2Data {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// O2FlowRate and O2Concentration are bytes, so each holds only 0 to 255 and is marshaled
        /// as an unsigned one-byte value. Changing either type would change the native signature
        /// the slot expects.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        byte O2FlowRate {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        byte O2Concentration {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
        }
        
        /// <summary>
        /// O2Method and Location return enums as their integer values, at DispIds 4 and 5.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        SpO2MethodModifiers O2Method {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        SpO2LocationModifiers Location {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
        }
        
        /// <summary>
        /// GetErrorData at DispId 25 again, in the sixth custom slot after the five properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        WAErrorData GetErrorData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object pParams) ;
    }
}
