#pragma warning disable 1591

namespace MelreFen
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    /// <summary>
    /// A parameter bag: Set stores a VARIANT under a WASDKParamID and Get reads one back. The Guid
    /// is the class ID used to activate the COM object, so changing it makes new activate a
    /// different registered class, or fail. FHidden hides the type from type-library browsers.
    /// ClassInterfaceType.None exposes no extra class interface, so the listed interfaces are the
    /// only way in.
    /// </summary>
    [Guid("41146466-F7F7-4E5C-AE33-0F204B83A369")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WADeviceCommandParamsClass : IDeviceCommandParams, WADeviceCommandParams
    {
        
        /// <summary>
        /// newVal is marshaled as a VARIANT, so any boxed value can be passed. Whether the COM
        /// object accepts a given type or ID is up to it; a refusal comes back as a managed
        /// exception built from the failing HRESULT.
        /// </summary>
        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Set([In] WASDKParamID id, [In, MarshalAs(UnmanagedType.Struct)] object newVal);
        
        /// <summary>
        /// The VARIANT result arrives as a boxed object, so callers must cast to the stored type.
        /// An empty VARIANT comes back as null.
        /// </summary>
        [DispId(21)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern object Get([In] WASDKParamID id);
    }
    
    /// <summary>
    /// A configuration object: Read takes one optional VARIANT, and Execute takes a command ID plus
    /// an optional VARIANT. This two-member shape, with dispatch IDs 21 and 22, recurs in each
    /// Config class below. The dispatch IDs must match the COM type's own for late-bound callers to
    /// reach the right member.
    /// </summary>
    [Guid("08B79412-57EC-4078-B714-DB913AF95787")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WADeviceConfigClass : IDeviceConfig, WADeviceConfig
    {
        
        /// <summary>
        /// Because pParamSet is marked Optional, a C# caller may omit it. The runtime then passes a
        /// missing-argument VARIANT (Type.Missing), not a null reference.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        /// <summary>
        /// The WASDKCommandID goes across as its underlying value, with an optional VARIANT
        /// argument. There is no return value, so a failing command shows up only as an exception
        /// from its HRESULT.
        /// </summary>
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }
    
    /// <summary>
    /// The widest wrapper: besides the five members shared with the other Data classes, it also
    /// implements IRendezvous. It gives access to the active patient and clinician, components,
    /// modules, records and datum, each returned as a COM interface wrapper.
    /// </summary>
    [Guid("985AE982-C747-4853-8CE7-536E67730F10")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WADeviceDataClass : IDeviceData, WADeviceData, IRendezvous
    {
        
        /// <summary>
        /// Request takes an optional parameter-set VARIANT. As with Read, omitting it sends a
        /// missing-argument marker rather than null.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        /// <summary>
        /// The returned ISDKConfig pointer is wrapped in a runtime-callable wrapper. The COM object
        /// stays referenced until that wrapper is released or collected.
        /// </summary>
        [DispId(22)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKConfig Properties();
        
        /// <summary>
        /// GetParams picks a parameter object by WASDKParamSetID and returns it typed only as
        /// ISDKParams. Casting it to another interface performs a QueryInterface on the COM object,
        /// which fails with InvalidCastException if the interface is not supported.
        /// </summary>
        [DispId(23)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKParams GetParams([In] WASDKParamSetID id);
        
        /// <summary>
        /// Execute here has dispatch ID 24, not the 22 it has on the Config classes, so the ID
        /// cannot be copied from one shape to the other.
        /// </summary>
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        
        /// <summary>
        /// Like Request, GetErrorData takes an optional VARIANT; omitting it sends a
        /// missing-argument marker. Its result is a WAErrorData interface wrapper.
        /// </summary>
        [DispId(25)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        
        /// <summary>
        /// ActivePatient and ActiveClinician use dispatch IDs 7 and 8, outside the 21–25 range of
        /// the shared members. Each call goes to the COM object again, so keep the returned wrapper
        /// if the same object is needed more than once.
        /// </summary>
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WAPatientData ActivePatient();
        
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WAClinicianData ActiveClinician();
        
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WAComponents GetComponents();
        
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WAModules GetModules();
        
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WARecords GetRecords();
        
        /// <summary>
        /// GetDatum, like GetComponents, GetModules and GetRecords above it, takes no argument and
        /// returns an interface wrapper. WAModules is the type that WAModulesClass below
        /// implements.
        /// </summary>
        [DispId(12)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WADatum GetDatum();
    }
    
    /// <summary>
    /// A device collection with events. ComSourceInterfaces names _IDevicesEvents as the outgoing
    /// event interface. The string lists interface names, each ended by a null character, with a
    /// second null ending the list; here the list holds a single name. Implementing
    /// _IDevicesEvents_Event is what gives the class its two events.
    /// </summary>
    [Guid("3DAAAE77-6882-44B1-AB11-6277F1A7F81F")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("MelreFen._IDevicesEvents\0\0")]
    [ComImport]
    public class WADevicesClass : IDevices, WADevices, _IDevicesEvents_Event
    {
        
        /// <summary>
        /// Item takes an int position and returns the device there as WADeviceData. The valid range
        /// of Index, and what happens outside it, are decided by the COM object and reported
        /// through its HRESULT.
        /// </summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WADeviceData Item([In] int Index);

        /// <summary>
        /// Adding a handler connects to the COM object's connection point for _IDevicesEvents. The
        /// handler is invoked when the object fires the matching event method.
        /// </summary>
        public virtual extern event _IDevicesEvents_DeviceArrivalEventHandler DeviceArrival;

        /// <summary>
        /// Remove a handler with -= using the same delegate instance; a different instance leaves
        /// the original handler attached.
        /// </summary>
        public virtual extern event _IDevicesEvents_DeviceRemovalEventHandler DeviceRemoval;
    }
    
    /// <summary>
    /// Same Set/Get shape and dispatch IDs 20 and 21 as WADeviceCommandParamsClass, but under its
    /// own class ID, so each activates a different COM class.
    /// </summary>
    [Guid("F93FA79C-D704-4173-9D9D-6008FD210313")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WAErrorDataParamsClass : IErrorDataParams, WAErrorDataParams
    {
        
        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Set([In] WASDKParamID id, [In, MarshalAs(UnmanagedType.Struct)] object newVal);
        
        [DispId(21)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern object Get([In] WASDKParamID id);
    }
    
    /// <summary>
    /// A Config shape: Read and Execute with optional VARIANT arguments and dispatch IDs 21 and 22.
    /// </summary>
    [Guid("207341CA-84A1-4AF0-B2E9-DF1F1EF290F8")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WAHeightConfigClass : IHeightConfig, WAHeightConfig
    {
        
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }
    
    /// <summary>
    /// A Data shape with only the five shared members, 21 through 25. Any readings must be fetched
    /// through GetParams or Properties, since it declares no getters of its own.
    /// </summary>
    [Guid("F4C1C21E-EE6F-4587-B964-6685CD08E6D5")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WAHeightDataClass : IHeightData, WAHeightData
    {
        
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKConfig Properties();
        
        [DispId(23)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKParams GetParams([In] WASDKParamSetID id);
        
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        
        [DispId(25)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }
    
    /// <summary>
    /// Same five-member Data shape as WAHeightDataClass. Only the class ID and the interfaces it
    /// implements differ.
    /// </summary>
    [Guid("7FEBCA2F-DEB7-4EE5-80C4-39A651919126")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WALocationClass : ILocation, WALocation
    {
        
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKConfig Properties();
        
        [DispId(23)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKParams GetParams([In] WASDKParamSetID id);
        
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        
        [DispId(25)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }
    
    /// <summary>
    /// A Config shape for modules, matching the other Config classes member for member.
    /// </summary>
    [Guid("4739A695-0456-4F08-B665-5C4D8A670C8A")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WAModuleConfigClass : IModuleConfig, WAModuleConfig
    {
        
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }
    
    /// <summary>
    /// Module data: the five shared Data members plus two read-only string properties with dispatch
    /// IDs 1 and 2. WAModulesClass.Item hands out objects of this kind.
    /// </summary>
    [Guid("CE25452F-7A71-4A7D-A080-A15D7519C13E")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WAModuleDataClass : IModuleData, WAModuleData
    {
        
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKConfig Properties();
        
        [DispId(23)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKParams GetParams([In] WASDKParamSetID id);
        
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        
        [DispId(25)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);

        /// <summary>
        /// The BSTR returned by the getter is copied into a managed string, so the string does not
        /// change if the COM object's value changes later. Read the property again to see a new
        /// value.
        /// </summary>
        [DispId(1)]
        public virtual extern string Description
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Version is a string, not a numeric type, so parse it before comparing versions;
        /// comparing as plain text would sort "10" before "9".
        /// </summary>
        [DispId(2)]
        public virtual extern string Version
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
    
    /// <summary>
    /// Another Set/Get parameter bag, with its own class ID and the same dispatch IDs 20 and 21.
    /// </summary>
    [Guid("9E0600C9-8794-45A5-8C7F-2EFCA8BD9D41")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WAModuleIndexerParamsClass : IModuleIndexerParams, WAModuleIndexerParams
    {
        
        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Set([In] WASDKParamID id, [In, MarshalAs(UnmanagedType.Struct)] object newVal);
        
        [DispId(21)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern object Get([In] WASDKParamID id);
    }
    
    /// <summary>
    /// A module collection reached through WADeviceData.GetModules.
    /// </summary>
    [Guid("52847796-6BE3-4505-A083-34F204C5EE46")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WAModulesClass : IModules, WAModules
    {
        
        /// <summary>
        /// Item here takes a WASDKObjectID rather than an int position as in WADevicesClass.Item,
        /// so modules are looked up by that ID.
        /// </summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WAModuleData Item([In] WASDKObjectID id);
    }
    
    /// <summary>
    /// A Config shape, identical in members and dispatch IDs to the other Config classes.
    /// </summary>
    [Guid("CD41E394-C909-4E5A-818E-900DA3D7DFC4")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WANIBPConfigClass : INIBPConfig, WANIBPConfig
    {
        
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }
    
    /// <summary>
    /// The five shared Data members plus a Status property and four int getters, with dispatch IDs
    /// 1 to 5.
    /// </summary>
    [Guid("6AFCEC12-50C4-4960-AAC2-DE55549F1707")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WANIBPDataClass : INIBPData, WANIBPData
    {
        
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKConfig Properties();
        
        [DispId(23)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKParams GetParams([In] WASDKParamSetID id);
        
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        
        [DispId(25)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);

        /// <summary>
        /// Each getter is a separate call into the COM object. Nothing here reads Status and the
        /// readings together, so each value is whatever its own call returns.
        /// </summary>
        [DispId(1)]
        public virtual extern DataStatus Status
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        /// <summary>
        /// Systolic, Diastolic, HR and MAP are plain ints. No unit conversion or scaling is applied
        /// here; each value passes through exactly as the COM object returns it.
        /// </summary>
        [DispId(2)]
        public virtual extern int Systolic
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            get;
        }

        [DispId(3)]
        public virtual extern int Diastolic
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            get;
        }

        [DispId(4)]
        public virtual extern int HR
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            get;
        }

        [DispId(5)]
        public virtual extern int MAP
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
        }
    }
    
    /// <summary>
    /// A Config shape with the same Read and Execute members and dispatch IDs.
    /// </summary>
    [Guid("895CE86A-F264-4B8F-8FB8-6FFEB595B5D6")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WAPainConfigClass : IPainConfig, WAPainConfig
    {
        
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }
    
    /// <summary>
    /// A Data shape with only the five shared members and no reading getters of its own.
    /// </summary>
    [Guid("585E079A-E953-4112-8C5B-1C88B1B36A4E")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WAPainDataClass : IPainData, WAPainData
    {
        
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Request([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        [DispId(22)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKConfig Properties();
        
        [DispId(23)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern ISDKParams GetParams([In] WASDKParamSetID id);
        
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
        
        [DispId(25)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern WAErrorData GetErrorData([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }
    
    /// <summary>
    /// The last Config shape, whose members match the other Config classes.
    /// </summary>
    [Guid("3D44FE79-45C0-4D08-A567-A59B0C81CF20")]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class WAPatientConfigClass : IPatientConfig, WAPatientConfig
    {
        
        /// <summary>
        /// Omitting pParamSet sends a missing-argument marker rather than null, as in every Read
        /// here.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Read([In, Optional, MarshalAs(UnmanagedType.Struct)] object pParamSet);
        
        /// <summary>
        /// Errors from the command surface only as exceptions from the HRESULT, since nothing is
        /// returned.
        /// </summary>
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] WASDKCommandID commandID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object pParams);
    }
}
#pragma warning restore 1591
