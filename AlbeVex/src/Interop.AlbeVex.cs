/*
 * Declares the managed COM interop surface for a device SDK: HRESULT-style error codes, a weight
 * unit enum, device and device-list interfaces, and the Vitals object with its events. Client code
 * creates the object with new Vitals(), which yields a VitalsClass whose extern members the
 * runtime forwards to the COM object. Devices come back as IDevices, whose Item(index) and Count
 * give the IDevice entries, each exposing the SourceId string. Arrival, removal and scan-complete
 * notifications come from the object's _IVitalsEvents source interface and surface as the three
 * managed events declared in _IVitalsEvents_Event.
 */
namespace AlbeVex
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    /// <summary>
    ///   Error codes returned to the caller upon error
    ///</summary>
    public enum ObdeLiaErrCode
    {
        /// <summary>
        /// Zero is the success value; every other member has the high bit set, the failure form of
        /// an HRESULT.
        /// </summary>
        ErrorSuccess = 0x0,

        /// <summary>
        /// unchecked is needed because 0x80044000 exceeds int.MaxValue; it wraps to the negative
        /// int -2147205120, the same signed form an HRESULT has in COMException.ErrorCode.
        /// </summary>
        InvalidParam = unchecked((int)0x80044000),

        NoMultipleInstances = unchecked((int)0x80044001),

        SDK_Disconnected = unchecked((int)0x80044002),

        SDK_Connected = unchecked((int)0x80044003),

        ConfigFileInvalid = unchecked((int)0x80044004),

        DeviceUnsupported = unchecked((int)0x80044005),

        NoDevices = unchecked((int)0x80044006),

        PendingRequest = unchecked((int)0x80044007),

        DeviceConnectionClosed = unchecked((int)0x80044008),

        DeviceCommunicationUnsupported = unchecked((int)0x80044009),

        ObjectUnsupported = unchecked((int)0x8004400A),

        CollectionUnsupported = unchecked((int)0x8004400B),

        ParamSetUnsuported = unchecked((int)0x8004400C),

        ObjectUninitialized = unchecked((int)0x8004400D),

        ConfigNotLoaded = unchecked((int)0x8004400E),

        ConfigAlreadyLoaded = unchecked((int)0x8004400F),

        ConfigNotAcquired = unchecked((int)0x80044010),

        ConfigInUse = unchecked((int)0x80044011),

        ConfigFileElement = unchecked((int)0x80044012),

        ConfigFileValue = unchecked((int)0x80044013),

        InvalidValue = unchecked((int)0x80044014),

        BuffSize = unchecked((int)0x80044015),

        ConfigFileSave = unchecked((int)0x80044016),

        NoXMLParser = unchecked((int)0x80044017),

        DeviceSendMessage = unchecked((int)0x80044018),

        DeviceTimeout = unchecked((int)0x80044019),

        DeviceDataEmpty = unchecked((int)0x8004401A),

        InsufficientMemory = unchecked((int)0x8004401B),

        /// <summary>
        /// A second block of codes starts here at 0x80045001 rather than continuing the 0x800440xx
        /// run.
        /// </summary>
        WACP_Unimplemented = unchecked((int)0x80045001),

        WACP_Unsupported = unchecked((int)0x80045002),

        WACP_Memory = unchecked((int)0x80045003),

        WACP_NoParameter = unchecked((int)0x80045004),

        WACP_InvalidParameter = unchecked((int)0x80045005),

        WACP_InvalidParameterRange = unchecked((int)0x80045006),

        WACP_NoObject = unchecked((int)0x80045007),

        WACP_ObjectDeserialize = unchecked((int)0x80045008),

        WACP_ObjectSerialize = unchecked((int)0x80045009),

        WACP_Context = unchecked((int)0x8004500A),

        WACP_ItemNotAvailable = unchecked((int)0x8004500B),

        /// <summary>
        /// The codes from here down stand alone and are not part of a contiguous run, so code that
        /// maps these values must not assume contiguous ranges.
        /// </summary>
        VSM_InvalidOperation = unchecked((int)0x800453E8),

        Spot_StoredSessionsUnsupported = unchecked((int)0x80047A9F),

        ObjectRequestRead = unchecked((int)0x80048000),
    }
    
    /// <summary>
    ///   Available types of units
    ///</summary>
    public enum WeightDisplayUnits
    {
        /// <summary>
        /// As the zero member, this is the value of default(WeightDisplayUnits) and of any
        /// unassigned field of this type.
        /// </summary>
        UNITS_LBS = 0,

        UNITS_KG = 1,

        /// <summary>
        /// Negative, so the members do not form a 0-based range and range checks such as value
        /// &gt;= 0 would reject this one.
        /// </summary>
        UNITS_G = -1,
    }
    
    /// <summary>
    ///   A device the SDK has found
    ///</summary>
    [ComImportAttribute()]
    [TypeLibTypeAttribute(((short)(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)))]
    [GuidAttribute("036867E6-AB88-4396-B737-20814898E031")]
    public interface IDevice
    {
        ///<summary>
        ///  The id that OnDeviceArrival and OnDeviceRemoval carry for this device
        ///</summary>
        [DispId(1)]
        string SourceId
        {
            // The accessor repeats DispId(1) so the getter carries the same dispatch id as the
            // property.
            [DispId(1)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
    
    /// <summary>
    ///   Devices found by the last scan, in the order they arrived
    ///</summary>
    [ComImportAttribute()]
    [TypeLibTypeAttribute(((short)(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)))]
    [GuidAttribute("260921FF-3DD1-41DD-9CDA-D6586862E518")]
    public interface IDevices
    {
        ///<summary>
        ///  Device at a zero-based index
        ///</summary>
        [DispId(0)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDevice Item([In] int Index);
        
        /// <summary>
        /// Count pairs with Item: valid indexes run from 0 to Count - 1.
        /// </summary>
        [DispId(1)]
        int Count
        {
            // The getter carries the property's DispId so it is invoked under the same id.
            [DispId(1)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            get;
        }
    }
    
    /// <summary>
    ///   Vitals interface; the DispIds are those of VitalsClass
    ///</summary>
    [ComImportAttribute()]
    [TypeLibTypeAttribute(((short)(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)))]
    [GuidAttribute("6624692C-B780-4C3A-BEF0-006F7520AB65")]
    public interface IVitals
    {
        /// <summary>
        /// For a ComImport interface, vtable slots follow the order members are declared here, so
        /// reordering or inserting members changes which native method an early-bound call reaches.
        /// Synch is optional with default false, so Connect() can be called with no argument.
        /// </summary>
        [DispId(1)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDevice Connect([In, Optional, DefaultParameterValue(false)] bool Synch);
        
        /// <summary>
        /// The dispatch ids jump from 1 to 23; they must match the COM object's ids, not be
        /// renumbered to be consecutive.
        /// </summary>
        [DispId(23)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IDevices GetDevices();
        
        /// <summary>
        /// Keeps its place between GetDevices and ScanDevices for the vtable order described on
        /// Connect.
        /// </summary>
        [DispId(24)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Disconnect();
        
        /// <summary>
        /// Like Connect, Synch defaults to false when the caller omits it.
        /// </summary>
        [DispId(25)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ScanDevices([In, Optional, DefaultParameterValue(false)] bool Synch);
    }
    
    /// <summary>
    ///  Vitals events interface
    ///</summary>
    [ComImportAttribute()]
    [TypeLibTypeAttribute(((short)(TypeLibTypeFlags.FDispatchable)))]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    [GuidAttribute("A9862C01-C46A-4B38-9E2D-0BABB1257E4B")]
    public interface _IVitalsEvents
    {
        ///<summary>
        ///  Device arrived
        ///</summary>
        ///<param name="SourceId">
        ///In parameter SourceId</param>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void OnDeviceArrival([In, MarshalAs(UnmanagedType.BStr)] string SourceId);
        
        ///<summary>
        ///  Device removed
        ///</summary>
        ///<param name="SourceId">
        ///In parameter SourceId</param>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void OnDeviceRemoval([In, MarshalAs(UnmanagedType.BStr)] string SourceId);
        
        ///<summary>
        ///  Scan complete
        ///</summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void OnDeviceScanComplete();
    }
    
    /// <summary>
    /// Mirrors OnDeviceArrival in _IVitalsEvents, including the BStr marshaling of SourceId, so a
    /// handler of this type matches the event interface's method.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVitalsEvents_OnDeviceArrivalEventHandler([In, MarshalAs(UnmanagedType.BStr)] string SourceId);

    /// <summary>
    /// Same shape as the arrival handler; SourceId is the id passed to OnDeviceRemoval.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVitalsEvents_OnDeviceRemovalEventHandler([In, MarshalAs(UnmanagedType.BStr)] string SourceId);

    /// <summary>
    /// Takes no arguments, matching OnDeviceScanComplete.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVitalsEvents_OnDeviceScanCompleteEventHandler();

    /// <summary>
    ///   Managed events over _IVitalsEvents, one for each of its methods
    ///</summary>
    [ComVisible(false)]
    [TypeLibTypeAttribute(((short)(TypeLibTypeFlags.FHidden)))]
    public interface _IVitalsEvents_Event
    {
        /// <summary>
        /// Each event's delegate type matches the signature of the _IVitalsEvents method with the
        /// same name.
        /// </summary>
        event _IVitalsEvents_OnDeviceArrivalEventHandler OnDeviceArrival;
        
        /// <summary>
        /// Raised for the OnDeviceRemoval method of _IVitalsEvents.
        /// </summary>
        event _IVitalsEvents_OnDeviceRemovalEventHandler OnDeviceRemoval;
        
        /// <summary>
        /// Raised for the OnDeviceScanComplete method of _IVitalsEvents.
        /// </summary>
        event _IVitalsEvents_OnDeviceScanCompleteEventHandler OnDeviceScanComplete;
    }
    
    /// <summary>
    ///   Vitals coclass interface; new Vitals() creates a VitalsClass
    ///</summary>
    [ComImportAttribute()]
    [GuidAttribute("6624692C-B780-4C3A-BEF0-006F7520AB65")]
    [CoClassAttribute(typeof(VitalsClass))]
    public interface Vitals : IVitals, _IVitalsEvents_Event
    {
    }

    /// <summary>
    /// ClassInterfaceType.None stops the runtime generating a class interface, so COM sees only the
    /// listed interfaces. The ComSourceInterfaces string names the event interface by full name;
    /// the list is terminated by a double null.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("775200FC-250A-41A1-AE01-67C18F248686")]
    [TypeLibTypeAttribute(((short)(TypeLibTypeFlags.FCanCreate)))]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComSourceInterfacesAttribute("AlbeVex._IVitalsEvents\0\0")]
    public class VitalsClass : IVitals, Vitals, _IVitalsEvents_Event
    {
        /// <summary>
        /// These DispIds and the member order must stay identical to IVitals, which this class
        /// implements alongside Vitals.
        /// </summary>
        [DispId(1)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IDevice Connect([In, Optional, DefaultParameterValue(false)] bool Synch);
        
        /// <summary>
        /// extern with InternalCall: the runtime supplies the call into the COM object, so there is
        /// no managed body.
        /// </summary>
        [DispId(23)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IDevices GetDevices();
        
        /// <summary>
        /// Forwards to the COM object like the other extern methods.
        /// </summary>
        [DispId(24)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void Disconnect();
        
        /// <summary>
        /// Same optional Synch default as IVitals.ScanDevices.
        /// </summary>
        [DispId(25)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void ScanDevices([In, Optional, DefaultParameterValue(false)] bool Synch);
        
        /// <summary>
        /// The runtime implements these extern events: adding a handler connects to the object
        /// through the source interface named in ComSourceInterfaces, and removing it disconnects.
        /// </summary>
        public virtual extern event _IVitalsEvents_OnDeviceArrivalEventHandler OnDeviceArrival;
        
        /// <summary>
        /// Removal events arrive through this event, wired the same way as OnDeviceArrival.
        /// </summary>
        public virtual extern event _IVitalsEvents_OnDeviceRemovalEventHandler OnDeviceRemoval;
        
        /// <summary>
        /// Scan-complete events arrive through this event, wired the same way as OnDeviceArrival.
        /// </summary>
        public virtual extern event _IVitalsEvents_OnDeviceScanCompleteEventHandler OnDeviceScanComplete;
    }
}
