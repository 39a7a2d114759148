/*
 * Connects to a device SDK over COM, follows device arrival and removal, and polls the current
 * device for NIBP, SpO2 and temperature readings. Results go to native function pointers that the
 * host registers through the Set*Callback methods. The expected order is: set callbacks,
 * Initialize, StartDataCapture. Capture can start before a device is present. On arrival the
 * device is read once at once, and a one-second timer is started if capture was requested. A mutex
 * guards the timer and the capture flag, since timer ticks and SDK events can arrive on other
 * threads.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using MelreFen;

namespace WelchAllynSDKWrapper 
{
    /// <summary>
    /// Dual COM interface, so clients can bind through the vtable or late-bind through IDispatch;
    /// only the members declared here are exposed that way.
    /// </summary>
    [ComVisible(true)]
    [Guid("bbdc3cdc-8760-4096-bcff-06004aa0e61d")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface WelchAllynControl
    {
        bool Initialize();
        bool Uninitialize();

        /// <summary>
        /// Capture may be requested before any device is connected; the request is remembered and
        /// polling begins when a device arrives.
        /// </summary>
        void StartDataCapture();
        void StopDataCapture();
        /// <summary>
        /// Each callback is a raw native function pointer, turned into a delegate at every use;
        /// IntPtr.Zero means the matching output is silently skipped.
        /// </summary>
        void SetNIBPCallback(IntPtr callback);
        void SetSpO2Callback(IntPtr callback);
        void SetTemperatureCallback(IntPtr callback);
        void SetClearCallback(IntPtr callback);
        void SetLogCallback(IntPtr callback);
    }

    /// <summary>
    /// ClassInterfaceType.None means COM clients see only WelchAllynControl, so the public Get*
    /// methods below are not declared for them.
    /// </summary>
    [ComVisible(true)]
    [Guid("dd91836f-f0eb-42ea-993d-0d8d503a4aec"),
    ClassInterface(ClassInterfaceType.None),
    ProgId("WelchAllynSDKWrapper.WelchAllynControlClass")]
    public class WelchAllynControlClass : WelchAllynControl
    {
        /// <summary>
        /// The public parameterless constructor is what COM activation through the ProgId uses; all
        /// SDK objects stay null until Initialize.
        /// </summary>
        public WelchAllynControlClass()
        {
            m_welchAllynConnectivity = null;
            m_welchAllynDevices = null;
            m_deviceArrival = null;
            m_deviceRemoval = null;
            m_deviceData = null;
            m_refreshTimer = null;

            m_dataCaptureActive = false;
            m_dataMutex = new System.Threading.Mutex();

            ResetCallbacks();
        }

        /// <summary>
        /// Hands in the connectivity object that Initialize otherwise creates through COM.
        /// </summary>
        public WelchAllynControlClass(WAConnectivityATL connectivity)
            : this()
        {
            m_welchAllynConnectivity = connectivity;
        }

        /// <summary>
        /// The finalizer only clears the stored pointers; it does not disconnect from the SDK.
        /// </summary>
        ~WelchAllynControlClass()
        {
            ResetCallbacks();
        }

        private void ResetCallbacks()
        {
            m_nibpCallback = IntPtr.Zero;
            m_spO2Callback = IntPtr.Zero;
            m_temperatureCallback = IntPtr.Zero;
            m_clearCallback = IntPtr.Zero;
            m_logCallback = IntPtr.Zero;
        }

        /// <summary>
        /// Uses an injected connectivity object if one was given, otherwise creates one. It then
        /// connects, fetches the device collection and subscribes to arrival and removal. Any
        /// exception is logged and yields false, leaving whatever steps had already succeeded in
        /// place.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                if (m_welchAllynConnectivity == null)
                {
                    m_welchAllynConnectivity = new WAConnectivityATL();
                }
                m_welchAllynConnectivity.Connect(null);
                m_welchAllynDevices = m_welchAllynConnectivity.GetDevices();

                // The handler delegates are kept in fields, so they stay referenced for as long as
                // this object subscribes to the events.
                m_deviceArrival = new _IDevicesEvents_DeviceArrivalEventHandler(OnDeviceArrival);
                m_deviceRemoval = new _IDevicesEvents_DeviceRemovalEventHandler(OnDeviceRemoval);
                m_welchAllynDevices.DeviceArrival += m_deviceArrival;
                m_welchAllynDevices.DeviceRemoval += m_deviceRemoval;
            }
            catch (Exception e)
            {
                // Failures are only visible if the log callback was set before Initialize, because
                // PrintLog drops messages when it is zero.
                PrintLog("Exception while connecting to SDK: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disconnects only when the SDK reports a live connection. Event handlers stay subscribed.
        /// </summary>
        public bool Uninitialize()
        {
            try
            {
                if (m_welchAllynConnectivity.IsConnected())
                {
                    m_welchAllynConnectivity.Disconnect();
                }
            }
            catch (Exception e)
            {
                PrintLog("Exception while disconnecting from SDK: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The timer is created only if a device is already attached; otherwise only the flag is
        /// set and StartDataCaptureIfActive creates the timer on arrival.
        /// </summary>
        public void StartDataCapture()
        {
            m_dataMutex.WaitOne();
            if (m_deviceData != null)
            {
                // A timer from an earlier call is stopped and disposed, so a second call replaces
                // it instead of adding another poll.
                if (m_refreshTimer != null)
                {
                    m_refreshTimer.Stop();
                    m_refreshTimer.Dispose();
                }
                // 1000 ms with AutoReset true gives one EvaluateData pass per second.
                m_refreshTimer = new System.Timers.Timer(1000);
                m_refreshTimer.Elapsed += new ElapsedEventHandler(OnRefreshEvent);
                m_refreshTimer.AutoReset = true;
                m_refreshTimer.Enabled = true;
            }
            m_dataCaptureActive = true;
            m_dataMutex.ReleaseMutex();
        }

        /// <summary>
        /// Clears the flag, so a later device arrival will not restart polling.
        /// </summary>
        public void StopDataCapture()
        {
            m_dataMutex.WaitOne();
            if (m_refreshTimer != null)
            {
                m_refreshTimer.Stop();
                m_refreshTimer.Dispose();
            }
            m_dataCaptureActive = false;
            m_dataMutex.ReleaseMutex();
        }

        public void SetNIBPCallback(IntPtr callback)
        {
            m_nibpCallback = callback;
        }

        public void SetSpO2Callback(IntPtr callback)
        {
            m_spO2Callback = callback;
        }

        public void SetTemperatureCallback(IntPtr callback)
        {
            m_temperatureCallback = callback;
        }

        public void SetClearCallback(IntPtr callback)
        {
            m_clearCallback = callback;
        }

        public void SetLogCallback(IntPtr callback)
        {
            m_logCallback = callback;
        }

        /// <summary>
        /// Returns false only when no device is attached or the SDK call throws. A non-success
        /// status still returns true. dataSent is only ever set to true here, never reset, so
        /// callers can OR several readings into one flag.
        /// </summary>
        public bool GetNIBPData(ref bool dataSent)
        {
            if (m_deviceData == null)
            {
                return false;
            }

            INIBPData nibpData = null;
            try
            {
                nibpData = (INIBPData)m_deviceData.GetDatum().Item(WASDKObjectID.WA_NIBPDataID);
                nibpData.Request(null);
                if (nibpData.Status == DataStatus.DS_SUCCESS)
                {
                    if (m_nibpCallback != IntPtr.Zero)
                    {
                        NIBPCallbackDelegate invoker = (NIBPCallbackDelegate)Marshal.GetDelegateForFunctionPointer(m_nibpCallback, typeof(NIBPCallbackDelegate));
                        // Values reach the host only when Status is DS_SUCCESS and a callback is
                        // registered; otherwise dataSent is left unchanged.
                        invoker(nibpData.Systolic, nibpData.Diastolic, nibpData.HR, nibpData.MAP);
                        dataSent = true;
                    }
                }
            }
            catch (Exception e)
            {
                PrintLog("Exception while getting NIBP data: " + e.Message);
                return false;
            }

            // Reached after a successful request too; GetErrorData logs only error or aborted
            // statuses.
            GetErrorData(nibpData, nibpData.Status, "NIBP");

            return true;
        }

        /// <summary>
        /// Same pattern as GetNIBPData, forwarding heart rate and saturation.
        /// </summary>
        public bool GetSpO2Data(ref bool dataSent)
        {
            if (m_deviceData == null)
            {
                return false;
            }

            ISpO2Data spO2Data = null;
            try
            {
                spO2Data = (ISpO2Data)m_deviceData.GetDatum().Item(WASDKObjectID.WA_SpO2DataID);
                spO2Data.Request(null);
                if (spO2Data.Status == DataStatus.DS_SUCCESS)
                {
                    if (m_spO2Callback != IntPtr.Zero)
                    {
                        SpO2CallbackDelegate invoker = (SpO2CallbackDelegate)Marshal.GetDelegateForFunctionPointer(m_spO2Callback, typeof(SpO2CallbackDelegate));
                        invoker(spO2Data.HR, spO2Data.Sat);
                        dataSent = true;
                    }
                }
            }
            catch (Exception e)
            {
	        PrintLog("Exception while getting SpO2 data: " + e.Message);
	        return false;
            }

            GetErrorData(spO2Data, spO2Data.Status, "SpO2");

            return true;
        }

        /// <summary>
        /// Same pattern as GetNIBPData, forwarding a single float reading.
        /// </summary>
        public bool GetTemperatureData(ref bool dataSent)
        {
            if (m_deviceData == null)
            {
                return false;
            }

            ITempData tempData = null;
            try
            {
                tempData = (ITempData)m_deviceData.GetDatum().Item(WASDKObjectID.WA_TempDataID);
                tempData.Request(null);
                if (tempData.Status == DataStatus.DS_SUCCESS)
                {
                    if (m_temperatureCallback != IntPtr.Zero)
                    {
                        TemperatureCallbackDelegate invoker = (TemperatureCallbackDelegate)Marshal.GetDelegateForFunctionPointer(m_temperatureCallback, typeof(TemperatureCallbackDelegate));
                        invoker(tempData.TEMPERATURE);
                        dataSent = true;
                    }
                }
            }
            catch (Exception e)
            {
                PrintLog("Exception while getting temperature data: " + e.Message);
                return false;
            }

            GetErrorData(tempData, tempData.Status, "temperature");

            return true;
        }

        /// <summary>
        /// Asks the module data for the device firmware entry by setting the species parameter
        /// before Request. The result is only written to the log, and the return value reports just
        /// whether the calls succeeded.
        /// </summary>
        public bool GetFirmwareVersion()
        {
            if (m_deviceData == null)
            {
                return false;
            }

            try
            {
                IModuleData moduleData = m_deviceData.GetModules().Item(WASDKObjectID.WA_ModuleDataID);
                ISDKParams sdkParams = moduleData.GetParams(WASDKParamSetID.WA_ModuleIndexerParamsID);
                sdkParams.Set(WASDKParamID.ModuleIndexerSpeciesParam, ModuleSpecies.DEVICE_FIRMWARE);
                moduleData.Request(sdkParams);
                PrintLog("GetFirmwareVersion(): Module: " + moduleData.Description + ", Version: " + moduleData.Version);
            }
            catch (Exception e)
            {
                PrintLog("Exception while getting firmware version: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// For DS_ERROR or DS_ABORTED it fetches the SDK error record and logs its code, class,
        /// text and description as one multi-line message. Other statuses produce no output, and
        /// any exception here is logged and swallowed.
        /// </summary>
        private void GetErrorData(ISDKData deviceData, DataStatus dataStatus, string dataType)
        {
            try
            {
                if (dataStatus == DataStatus.DS_ERROR || dataStatus == DataStatus.DS_ABORTED)
                {
                    WAErrorData errorData = deviceData.GetErrorData(null);
                    string log = "Error Code: " + errorData.ErrorCode +
                                 "\nError ClassID: " + errorData.ErrClassID +
                                 "\nError Text: " + errorData.ErrorText +
                                 "\nError Description: " + errorData.Description;
                    PrintLog(log);
                }
            }
            catch (Exception e)
            {
                PrintLog("Exception while getting " + dataType + " error data: " + e.Message);
            }
        }

        /// <summary>
        /// Called from device arrival. It replaces any existing timer only when capture was
        /// requested and a device is now set, mirroring StartDataCapture.
        /// </summary>
        private void StartDataCaptureIfActive()
        {
            m_dataMutex.WaitOne();
            if (m_dataCaptureActive && m_deviceData != null)
            {
                if (m_refreshTimer != null)
                {
                    m_refreshTimer.Stop();
                    m_refreshTimer.Dispose();
                }
                m_refreshTimer = new System.Timers.Timer(1000);
                m_refreshTimer.Elapsed += new ElapsedEventHandler(OnRefreshEvent);
                m_refreshTimer.AutoReset = true;
                m_refreshTimer.Enabled = true;
            }
            m_dataMutex.ReleaseMutex();
        }

        /// <summary>
        /// Stops the timer on removal but leaves m_dataCaptureActive true, so the next arrival
        /// restarts polling without another StartDataCapture call.
        /// </summary>
        private void StopDataCaptureIfActive()
        {
            m_dataMutex.WaitOne();
            if (m_dataCaptureActive && m_refreshTimer != null)
            {
                m_refreshTimer.Stop();
                m_refreshTimer.Dispose();
            }
            m_dataMutex.ReleaseMutex();
        }

        /// <summary>
        /// One flag is shared across all three readings. For example, if NIBP succeeds with a
        /// callback set but SpO2 and temperature fail, the flag ends true and clear is not sent.
        /// Clear is sent only when none of the three delivered data.
        /// </summary>
        private void EvaluateData()
        {
            bool dataReceived = false;

            GetNIBPData(ref dataReceived);
            GetSpO2Data(ref dataReceived);
            GetTemperatureData(ref dataReceived);

            if (!dataReceived && m_clearCallback != IntPtr.Zero)
            {
                VoidCallbackDelegate invoker = (VoidCallbackDelegate)Marshal.GetDelegateForFunctionPointer(m_clearCallback, typeof(VoidCallbackDelegate));
                invoker();
            }
        }

        /// <summary>
        /// The device is stored first because every Get* method returns false while m_deviceData is
        /// null. It is then read once immediately, before the timer's first tick a second later.
        /// </summary>
        private void OnDeviceArrival(string bszDeviceID, WADeviceData pDevice)
        {
            PrintLog("OnDeviceArrival: " + bszDeviceID);

            m_deviceData = pDevice;
            EvaluateData();

            GetFirmwareVersion();
            StartDataCaptureIfActive();
        }

        /// <summary>
        /// Clearing the device makes any in-flight or later poll return false without touching the
        /// SDK.
        /// </summary>
        private void OnDeviceRemoval(string bszDeviceID)
        {
            PrintLog("OnDeviceRemoval: " + bszDeviceID);

            m_deviceData = null;
            StopDataCaptureIfActive();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this runs off the
        /// caller's thread.
        /// </summary>
        private void OnRefreshEvent(object source, ElapsedEventArgs e)
        {
            EvaluateData();
        }

        /// <summary>
        /// Logging is a no-op until a log callback is set.
        /// </summary>
        private void PrintLog(string message)
        {
            if (m_logCallback != IntPtr.Zero)
            {
                StringCallbackDelegate invoker = (StringCallbackDelegate)Marshal.GetDelegateForFunctionPointer(m_logCallback, typeof(StringCallbackDelegate));
                // The string is marshalled as a null-terminated ANSI string, and the length passed
                // is the managed character count.
                invoker(message, message.Length);
            }
        }

        private WAConnectivityATL m_welchAllynConnectivity;
        private WADevices m_welchAllynDevices;
        private _IDevicesEvents_DeviceArrivalEventHandler m_deviceArrival;
        private _IDevicesEvents_DeviceRemovalEventHandler m_deviceRemoval;
        /// <summary>
        /// The single current device. A later arrival overwrites it, and any removal clears it
        /// regardless of which device ID was removed.
        /// </summary>
        private WADeviceData m_deviceData;

        private bool m_dataCaptureActive;
        /// <summary>
        /// Unnamed and local to this instance, and it must be released on the thread that acquired
        /// it, which each guarded method does within the same call.
        /// </summary>
        private System.Threading.Mutex m_dataMutex;
        private IntPtr m_nibpCallback;
        private IntPtr m_spO2Callback;
        private IntPtr m_temperatureCallback;
        private IntPtr m_clearCallback;
        private IntPtr m_logCallback;
        private System.Timers.Timer m_refreshTimer;
    }

    /// <summary>
    /// These delegates carry no UnmanagedFunctionPointer attribute, so the platform default calling
    /// convention is used when native pointers are wrapped; native callbacks must match these
    /// parameter types.
    /// </summary>
    internal delegate void NIBPCallbackDelegate(int systolic, int diastolic, int heartRate, int map);
    internal delegate void SpO2CallbackDelegate(int heartRate, int saturation);
    internal delegate void StringCallbackDelegate([MarshalAs(UnmanagedType.LPStr)] string value, int length);
    internal delegate void TemperatureCallbackDelegate(float temperature);
    internal delegate void VoidCallbackDelegate();
}
