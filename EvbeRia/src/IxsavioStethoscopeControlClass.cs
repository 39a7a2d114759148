using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Ixsavio.Sdk;
using Ixsavio.Sdk.Core;
using Ixsavio.Sdk.Ble.Core;

namespace EvbeRia
{
    // This managed code wrapper implments the IxsavioStethoscopeControl interface for an Ixsavio stethoscope. The
    // dynamic library that will be created from this project will be included in the unity project.
    public class IxsavioStethoscopeControlClass : IxsavioStethoscopeControl
    {
        // Ixsavio stethoscope
        private IIxsavioDeviceManager m_ixsavioDeviceManager;
        private IIxsavioDevice m_stethoscope;
        private ManualResetEvent m_stethoscopeDetectedEvent;

        // Audio capture
        private AudioCaptureThread m_audioCaptureThread;
        private IntPtr m_stethoscopeReadDataCallback;
        private IntPtr m_stethoscopeReadDataStoppedCallback;

        // Ixsavio Logging
        private IntPtr m_stethoscopeLogCallback;
        private IntPtr m_stethoscopeFatalErrorCallback;
        private IntPtr m_stethoscopeExceptionCallback;
        private IntPtr m_stethoscopeUnhandledExceptionCallback;

        // Stethoscope Callbacks
        private IntPtr m_stethoscopeBatteryLevelChangedCallback;
        private IntPtr m_stethoscopeSignalLevelChangedCallback;
        private IntPtr m_stethoscopeSequenceNumberErrorCallback;
        private IntPtr m_stethoscopeSignalLevelSupportedCallback;
        private IntPtr m_stethoscopeSampleRateChangedCallback;

        // Search List
        private IntPtr m_stethoscopeUpdateNameCallback;
        private IntPtr m_stethoscopeUpdateListCallback;

        // Stethoscope state
        private bool m_isConnected; // used to communicate state to the main thread, so protect across threads

        private bool m_userDisconnected;
        private readonly object m_userDisconnectedMutex;

        private string m_stethoscopeId = "";
        private string m_connectableId = ""; // used to determine if a device has been found that can be connected to (isn't updated in the background)

        private bool m_isScanningExternally = false;

        public IxsavioStethoscopeControlClass()
        {
            // Set a callback when the CLR (Common Language Runtime) crashes
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionEventHandler);

            // Initialize the instance variables
            m_ixsavioDeviceManager = null;
            m_stethoscope = null;
            m_stethoscopeDetectedEvent = null;

            m_isConnected = false;

            m_userDisconnected = false;
            m_userDisconnectedMutex = new object();

            // Reset callbacks right away in case Unity (or other code) calls logging which calls the callbacks before Initialize is called
            ResetCallbacks();

            // Set SDK logging level
            RobotBleConfig.Log = PrintLog;

            // Make sure that the Ixsavio SDK processes Bluetooth is the same even when removing and reinserting the dongle
            // or restarting the app
            try
            {
                RobotBleAdapterInstaller.Install();
            }
            catch (Exception e)
            {
                // A failed install is reported as fatal but does not stop construction.
                FatalError($"Failed to install RobotBleAdapter: {e}");
            }
        }

        /// <summary>
        /// Runs on the finalizer thread. The cleanup mirrors Disconnect, but leaves the
        /// user-disconnect flag unset.
        /// </summary>
        ~IxsavioStethoscopeControlClass()
        {
            // Clean up Ixsavio stethoscope code
            try
            {
                if (m_stethoscope != null)
                {
                    RemoveStethoscopeEventListeners();

                    // In the device stethoscope data doesn't appear to be received after
                    // the stethoscope/Bluetooth is turned off or a Bluetooth adapter is unplugged or plugged back in
                    // without disconnecting, closing, and disposing of the stethoscope. However, DisconnectAsync() and 
                    // WaitFor() can still get stuck, so wait for limited time
                    int waitDisconnectTimeoutMs = Constants.DisconnectTimeout;
                    // Bounded to 5 seconds so finalization cannot hang on a stuck disconnect.
                    var disconnectSuccess = m_stethoscope.DisconnectAsync().Wait(waitDisconnectTimeoutMs);
                    if (!disconnectSuccess)
                    {
                        PrintLog($"Failed to disconnect after waiting for {waitDisconnectTimeoutMs / 1000} seconds");
                    }

                    m_stethoscope.Close();
                    m_stethoscope.Dispose();
                    m_stethoscope = null;
                }
            }
            catch (Exception e)
            {
                PrintException($"Exception while cleaning up the stethoscope object: {e}");
            }

            // Clean up the manager
            CloseIxsavioDeviceManager();

            // Clean up stethoscope detected event
            m_stethoscopeDetectedEvent?.Dispose();
            m_stethoscopeDetectedEvent = null;

            // Make sure that any Ixsavio SDK resources are released. On Windows and macOS this is needed before creating a
            // new Ixsavio device manager after disconnecting from the stethoscope
            try
            {
                // Forces collection so the SDK releases its resources before another manager is
                // created.
                GC.Collect();
            }
            catch (Exception e)
            {
                PrintException($"Exception while garbage collecting the stethoscope: {e}");
            }

            PrintLog("Cleaned up Ixsavio stethoscope control class");

            // reset again to make sure no Unity code is running that could call log functions
            ResetCallbacks();

            // Clear callback
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(UnhandledExceptionEventHandler);
        }

        /// <summary>
        /// Must be called before Connect or StartScanning, which reset and wait on the detection
        /// event created here.
        /// </summary>
        public void Initialize()
        {
            InitializeStethoscopeDetectedEvent();
        }

        // Connect to the stethoscope - scanning and connection can take some time, so this function is not on the main thread.
        // This function will block until the stethoscope is connected or cancelled, until there is a fatal error, or until the
        // attempt fails due to any other reason.
        public bool Connect(int gainMultiplier, ref string id)
        {
            lock (m_userDisconnectedMutex) 
            {
                m_userDisconnected = false;
            }
            // A null id becomes an empty target address, so the SDK is not pointed at any
            // particular device.
            RobotBleConfig.TargetDeviceAddress = id ?? string.Empty;

            // Don't scan for other devices if the BLE API is already scanning externally
            StopScanning();

            // The connectable id is cleared so a device detected during an earlier scan is not
            // treated as available for this attempt.
            m_connectableId = "";
            m_stethoscopeId = id ?? "";

            // First, try to connect to the stethoscope without scanning. This is much more
            // likely to succeed
            bool success = ConnectToFirstAvailable(ref id);
            if (!success)
            {
                // Try to connect - start by scanning for a device. If one is detected, pass its ID to connect
                if (!InitializeIxsavioDeviceManager())
                {
                    return false;
                }

                // These both need to be started to use the Ixsavio SDK in this mode
                BleAdapterFactory.Instance.StartScanning();
                // The adapter must be scanning for the whole manager scan. It is stopped whether
                // or not a stethoscope was detected.
                bool scanning_success = ScanForStethoscopes();
                BleAdapterFactory.Instance.StopScanning();

                if (!scanning_success)
                {
                    return false;
                }
            }

            // Retry connecting to the first found stethoscope (so long as the user isn't disconnecting)
            for (int retryIdx = 0; !success && retryIdx < Constants.ConnectRetries; ++retryIdx)
            {
                try 
                {
                    // A StopConnecting call between attempts makes Connect return false without
                    // further tries.
                    if (UserDisconnected())
                    {
                        return false;
                    }
                    success = ConnectToFirstAvailable(ref id);
                    if (!success && retryIdx < (Constants.ConnectRetries - 1))
                    {
                        Thread.Sleep(Constants.RetryConnectSleepDuration);
                    }
                }
                catch (Exception e)
                {
                    PrintException($"Exception while connecting to stethoscope: {e}");
                    if (retryIdx < (Constants.ConnectRetries - 1))
                    {
                        lock (m_userDisconnectedMutex)
                        {
                            // This waits up to 200 ms on the mutex instead of sleeping.
                            // StopConnecting pulses the same object, so a disconnect request cuts
                            // the delay short.
                            Monitor.Wait(m_userDisconnectedMutex, Constants.RetryConnectSleepDuration);
                        }
                    }
                }
            }

            // Written from this worker thread and cleared from the Disconnected event handler.
            m_isConnected = success;
            if (m_isConnected && m_stethoscope != null) {
                // Add/remove event listeners to connect/disconnect
                m_stethoscope.Disconnected += Disconnected;

                // Set gain - this can't be done until the stethoscope is connected
                SetGain(gainMultiplier);

                // Update name of stethoscope - this can't be done until after the stethoscope is connected
                // to ensure that the name is updated properly
                try {
                    // The name is read from the connected device; a failure here is logged but
                    // does not make Connect return false.
                    UpdateName(m_stethoscope.Name);
                }
                catch (Exception e)
                {
                    PrintException($"Exception while updating stethoscope name: {e}");
                }
            }

            return success;
        }

        public bool Disconnect()
        {
            PrintLog("Starting to disconnect from the stethoscope");

            bool success = true;
            try 
            {
                if (m_stethoscope == null)
                {
                    PrintLog("Stethoscope has not been initialized");
                    success = false;
                }
                else
                {
                    // If the device stethoscope is connecting, tell it to stop
                    StopConnecting();

                    // Remove event listeners
                    RemoveStethoscopeEventListeners();

                    // In the device stethoscope data doesn't appear to be received after
                    // the stethoscope/Bluetooth is turned off or a Bluetooth adapter is unplugged or plugged back in
                    // without disconnecting, closing, and disposing of the stethoscope. However, DisconnectAsync() and 
                    // WaitFor() can still get stuck, so wait for limited time
                    int waitDisconnectTimeoutMs = Constants.DisconnectTimeout;
                    // Bounded to 5 seconds, so a stuck disconnect is logged and Close/Dispose
                    // still run.
                    var disconnectSuccess = m_stethoscope.DisconnectAsync().Wait(waitDisconnectTimeoutMs);
                    if (!disconnectSuccess)
                    {
                        PrintLog($"Failed to disconnect after waiting for {waitDisconnectTimeoutMs / 1000} seconds");
                    }

                    m_stethoscope.Close();
                    m_stethoscope.Dispose();
                    m_stethoscope = null;
                }
            }
            catch (Exception e)
            {
                PrintException($"Exception while disconnecting from the stethoscope: {e}");
                success = false;
            }

            // Also, clean up the manager
            CloseIxsavioDeviceManager();

            // Make sure that any Ixsavio SDK resources are released. On Windows and macOS this is needed before creating a
            // new Ixsavio device manager after disconnecting from the stethoscope
            try
            {
                GC.Collect();
            }
            catch (Exception e)
            {
                PrintException($"Exception while garbage collecting the stethoscope: {e}");
                success = false;
            }

            PrintLog("Finished disconnecting from the stethoscope");

            return success;
        }

        /// <summary>
        /// Sets a sticky flag that stays true until the next Connect clears it.
        /// </summary>
        public void StopConnecting()
        {
            lock (m_userDisconnectedMutex)
            {
                m_userDisconnected = true;
                // Wakes any Connect retry blocked in Monitor.Wait so it can see the flag and
                // return false promptly.
                Monitor.PulseAll(m_userDisconnectedMutex);
            }
        }

        // Start scanning for stethoscopes via the IxsavioDeviceManager. This can take some time, so this function is not on the main thread.
        // This function will block until a stethoscope is found or until the attempt fails due to any other reason.
        public bool StartScanning()
        {
            // Retries up to 3 times, stopping as soon as external scanning is active. Calling it
            // while already scanning returns true without doing anything.
            for (int retryIdx = 0; retryIdx < Constants.StartScanningRetries && !m_isScanningExternally; ++retryIdx)
            {
                try 
                {
                    m_stethoscopeId = "";

                    if (!InitializeIxsavioDeviceManager())
                    {
                        continue;
                    }

                    BleAdapterFactory.Instance.StartScanning();

                    PrintLog("Starting scanning for stethoscopes externally");
                    // The scan start is bounded to 5 seconds. Only a completed start sets the
                    // external-scanning flag that gates list updates to the host.
                    if (Task.Run(() => { m_ixsavioDeviceManager.StartBleScan(); }).Wait(Constants.StartScanningTimeout))
                    {
                        PrintLog("Started scanning for stethoscopes externally");
                        m_isScanningExternally = true;

                        // Devices announced while StartBleScan ran came before the flag was set,
                        // so they are sent to the host's list now.
                        foreach (IIxsavioDevice device in m_ixsavioDeviceManager.Devices.ToList())
                        {
                            if (device.IsConnectable)
                            {
                                UpdateList(device.Id, device.Name, true);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    PrintException($"Exception while starting scanning for stethoscopes: {e}");
                }

                if (!m_isScanningExternally)
                {
                    // The adapter scan started above is undone on every attempt that did not reach
                    // the scanning state.
                    BleAdapterFactory.Instance.StopScanning();
                }
            }
            
            return m_isScanningExternally;
        }

        public bool StopScanning()
        {
            // Calling this when not scanning externally is a no-op that reports success; Connect
            // and CloseIxsavioDeviceManager rely on this.
            if (!m_isScanningExternally)
            {
                return true;
            }

            PrintLog("Stopping scanning for stethoscopes externally");
            // The flag is cleared before stopping, so a nested call through CloseIxsavioDeviceManager
            // returns immediately. Device add/remove events also stop reaching the host list from
            // this point.
            m_isScanningExternally = false;

            bool success = true;
            try 
            {
                if (m_ixsavioDeviceManager != null)
                {
                    success = Task.Run(() => { m_ixsavioDeviceManager.StopBleScan(); }).Wait(Constants.StopScanningTimeout);
                }
            }
            catch (Exception e)
            {
                // Just log the fact that there was an exception, this is best effort
                PrintLog($"Exception occurred while stopping BLE scanning: {e}");
                success = false;
            }
            finally {
                // The adapter scan is stopped even if StopBleScan throws or times out.
                BleAdapterFactory.Instance.StopScanning();
            }

            PrintLog("Stopped scanning for stethoscopes externally");

            return success;
        }

        // Set the gain  multiplier for the stethoscope
        public bool SetGain(int gainMultiplier)
        {
            bool success = true;
            try 
            {
                if (m_stethoscope == null)
                {
                    PrintLog("Stethoscope has not been initialized");
                    success = false;
                }
                else
                {
                    int defaultGain = Constants.IxsavioDefaultGain;
                    if (m_stethoscope is IxsavioDuo)
                    {
                        // Increase gain because default is so low
                        defaultGain = Constants.IxsavioDuoGain;
                    }
                    else if (m_stethoscope is IxsavioCore2)
                    {
                        // Increase gain because default is so low
                        defaultGain = Constants.IxsavioCore2Gain;
                    }

                    // A multiplier of 1 or less (including 0 or negative) keeps the default gain.
                    // Larger values scale it, so a multiplier of 3 gives 6 on an IxsavioDuo or
                    // IxsavioCore2 and 3 on other models.
                    m_stethoscope.Gain = (gainMultiplier > 1) ? (defaultGain * gainMultiplier) : (defaultGain);
                    PrintLog($"Set stethoscope gain to: {m_stethoscope.Gain}. Default gain: {defaultGain}");
                }
            }
            catch (Exception e)
            {
                PrintException($"Exception while setting stethoscope gain: {e}");
                success = false;
            }

            return success;
        }

        // Audio callbacks
        public void SetStethoscopeReadDataCallback(long callback)
        {
            m_stethoscopeReadDataCallback = new IntPtr(callback);
        }

        public void SetStethoscopeReadDataStoppedCallback(long callback)
        {
            m_stethoscopeReadDataStoppedCallback = new IntPtr(callback);
        }

        public bool StartOrStopAudioCapture(bool start)
        {
            return start ? StartAudioCaptureThread() : StopAudioCaptureThread();
        }

        // Ixsavio Log Callback
        public void SetStethoscopeLogCallback(long callback)
        {
            m_stethoscopeLogCallback = new IntPtr(callback);
        }

        public void SetStethoscopeFatalErrorCallback(long callback)
        {
            m_stethoscopeFatalErrorCallback = new IntPtr(callback);
        }

        public void SetStethoscopeExceptionCallback(long callback)
        {
            m_stethoscopeExceptionCallback = new IntPtr(callback);
        }

        public void SetStethoscopeUnhandledExceptionCallback(long callback)
        {
            m_stethoscopeUnhandledExceptionCallback = new IntPtr(callback);
        }

        // Stethoscope Callbacks
        public void SetStethoscopeBatteryLevelChangedCallback(long callback)
        {
            m_stethoscopeBatteryLevelChangedCallback = new IntPtr(callback);
        }

        public void SetStethoscopeSignalLevelChangedCallback(long callback)
        {
            m_stethoscopeSignalLevelChangedCallback = new IntPtr(callback);
        }

        public void SetStethoscopeSequenceNumberErrorCallback(long callback)
        {
            m_stethoscopeSequenceNumberErrorCallback = new IntPtr(callback);
        }

        public void SetStethoscopeSignalLevelSupportedCallback(long callback)
        {
            m_stethoscopeSignalLevelSupportedCallback = new IntPtr(callback);
        }

        public void SetStethoscopeSampleRateChangedCallback(long callback)
        {
            m_stethoscopeSampleRateChangedCallback = new IntPtr(callback);
        }

        public void SetStethoscopeUpdateNameCallback(long callback)
        {
            m_stethoscopeUpdateNameCallback = new IntPtr(callback);
        }

        public void SetStethoscopeUpdateListCallback(long callback)
        {
            m_stethoscopeUpdateListCallback = new IntPtr(callback);
        }

        private void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs args)
        {
            UnhandledException($"About to crash. Caught unhandled IxsavioStethoscopeSDKWrapper exception: {args.ExceptionObject}");
        }

        private bool InitializeIxsavioDeviceManager()
        {
            try
            {
                // Any previous manager and its listeners are released before a new one is created,
                // so events are never delivered twice.
                CloseIxsavioDeviceManager();

                // Requires Initialize to have created the detection event; clearing it drops
                // detections from the previous manager.
                m_stethoscopeDetectedEvent.Reset();
                m_ixsavioDeviceManager = new IxsavioDeviceManager();
                if (m_ixsavioDeviceManager == null)
                {
                    PrintLog("Ixsavio device manager has not been initialized");
                    return false;
                }

                AddIxsavioDeviceManagerEventListeners();
            }
            catch (Exception e)
            {
                FatalError($"Exception occurred while creating an Ixsavio device manager: {e}");
                m_ixsavioDeviceManager = null;
                return false;
            }

            return true;
        }

        private void CloseIxsavioDeviceManager()
        {
            try
            {
                if (m_ixsavioDeviceManager != null)
                {
                    StopScanning();

                    RemoveIxsavioDeviceManagerEventListeners();
                    m_ixsavioDeviceManager.Dispose();
                    m_ixsavioDeviceManager = null;
                }
            }
            catch (Exception e)
            {
                PrintException($"Exception while cleaning up the Ixsavio device manager object: {e}");
            }
        }

        private void InitializeStethoscopeDetectedEvent()
        {
            try
            {
                // Re-initializing replaces the event, releasing the old handle first.
                m_stethoscopeDetectedEvent?.Dispose();
                m_stethoscopeDetectedEvent = new ManualResetEvent(false);
            }
            catch (Exception e)
            {
                FatalError($"Exception occurred while creating the stethoscope detection event: {e}");
                m_stethoscopeDetectedEvent = null;
            }
        }

        private bool ConnectToFirstAvailable(ref string id)
        {
            if (m_ixsavioDeviceManager == null)
            {
                PrintLog("Ixsavio device manager has not been initialized");
                return false;
            }

            bool success = false;
            try 
            {
                int deviceIdx = 0;
                for (; !success && deviceIdx < m_ixsavioDeviceManager.Devices.Count(); ++deviceIdx)
                {
                    IIxsavioDevice device = m_ixsavioDeviceManager.Devices.ElementAt(deviceIdx);
                    // Skips null entries and devices that are neither connectable nor the one last
                    // reported connectable by the add/update event. When a non-empty id was
                    // requested, it also skips every device with a different id.
                    if (device is null || (!device.IsConnectable && device.Id != m_connectableId) || (!string.IsNullOrEmpty(id) && device.Id != id))
                    {
                        continue;
                    }

                    // Pair to the stethoscope if needed
                    if (!PairDeviceIfNeeded(ref device))
                    {
                        PrintLog($"Failed to pair the stethoscope: {device.Name} {device.FirmwareVersion?.Version} ({device.Id})");
                        continue;
                    }
                    m_stethoscope = device;
                    AddStethoscopeEventListeners();

                    // Connect to the stethoscope
                    PrintLog($"Connecting to the stethoscope: {m_stethoscope.Name} {m_stethoscope.FirmwareVersion?.Version} ({m_stethoscope.Id})");

                    int waitConnectTimeoutMs = Constants.ConnectTimeout;
                    // The connect is bounded to 10 seconds. On timeout the listeners added above
                    // are removed and the method returns at once, without trying the remaining
                    // devices in the list.
                    var connectSuccess = device.ConnectAsync(false).Wait(waitConnectTimeoutMs);
                    if (!connectSuccess)
                    {
                        PrintLog($"Failed to connect to the stethoscope after waiting for {waitConnectTimeoutMs / 1000} seconds");
                        RemoveStethoscopeEventListeners();
                        m_stethoscope = null;
                        // The detection event is cleared so the next scan waits for a fresh
                        // add/update event rather than reusing this one.
                        m_stethoscopeDetectedEvent.Reset();
                        return false;
                    }

                    PrintLog($"Successfully paired and connected to the stethoscope: {m_stethoscope.Name} {m_stethoscope.FirmwareVersion?.Version} ({m_stethoscope.Id})");
                    success = true;

                    id = m_stethoscope.Id;
                    m_connectableId = ""; // Reset this so that it's not used again
                    m_stethoscopeId = id; // Make sure that only the specified stethoscope is connected if that's the case

                    m_stethoscopeDetectedEvent.Reset();

                    if (m_stethoscopeSignalLevelSupportedCallback != IntPtr.Zero)
                    {
                        // The host learns whether signal level is supported only after a
                        // successful connect, because the value is read from the connected device.
                        Marshal.GetDelegateForFunctionPointer<BoolCallbackDelegate>(m_stethoscopeSignalLevelSupportedCallback)(m_stethoscope.SignalLevelSupported);
                    }
                    else
                    {
                        PrintLog($"No callback available. Signal level supported: {m_stethoscope.SignalLevelSupported}");
                    }
                }

                // deviceIdx equal to the count means every listed device was tried or skipped.
                // This also covers an empty list.
                if (!success && deviceIdx == m_ixsavioDeviceManager.Devices.Count())
                {
                    PrintLog("No stethoscopes available to connect to");
                    m_stethoscopeDetectedEvent.Reset();
                }
            }
            catch (Exception e)
            {
                PrintException($"Connection Error: Exception while connecting to stethoscope: {e}");
                RemoveStethoscopeEventListeners();
                m_stethoscope = null;
            }

            return success;
        }

        private bool PairDeviceIfNeeded(ref IIxsavioDevice device)
        {
            if (!device.IsPairingRequired)
            {
                return true;
            }

            bool hadException = false;
            int pairIdx;
            // At most 3 pairing attempts, each bounded to 10 seconds. The loop ends early once the
            // device reports paired or the user disconnects.
            for (pairIdx = 0; pairIdx < Constants.PairRetries && !device.IsPaired && !m_userDisconnected; ++pairIdx)
            {
                try
                {
                    const int waitPairTimeSec = 10;
                    const int waitPairTimeoutMs = waitPairTimeSec * 1000;
                    PrintLog($"Pairing the stethoscope: {device.Name} {device.FirmwareVersion?.Version} ({device.Id})");
                    var pairSuccess = device.PairAsync().Wait(waitPairTimeoutMs);
                    if (pairSuccess)
                    {
                        break;
                    }

                    PrintLog($"Failed to pair the stethoscope after waiting {waitPairTimeSec} seconds");
                }
                catch (Exception e)
                {
                    // Only the first exception goes to the exception callback; later ones are
                    // logged so repeated failures do not flood the host with error reports.
                    if (!hadException)
                    {
                        hadException = true;
                        PrintException($"Pairing Error: Exception while pairing the stethoscope on attempt {pairIdx + 1}/{Constants.PairRetries}: {e}");
                    }
                    else
                    {
                        PrintLog($"Pairing Error: Subsequent exception while pairing the stethoscope on attempt {pairIdx + 1}/{Constants.PairRetries}: {e}");
                    }
                }
            }

            // Returns true when the device reports paired, or when the loop left before its third
            // pass. That happens after a successful PairAsync break, or when a user disconnect
            // stopped the retries early.
            return device.IsPaired || pairIdx < Constants.PairRetries;
        }

        private bool ScanForStethoscopes()
        {
            for (int scanIdx = 0; scanIdx < Constants.ReinitializeRetries && !m_userDisconnected; ++scanIdx)
            {
                try 
                {
                    if (m_ixsavioDeviceManager == null && !InitializeIxsavioDeviceManager())
                    {
                        continue;
                    }

                    // Begin scanning for the stethoscope
                    PrintLog("Starting scanning for stethoscope");
                    // A scan start that does not finish within 5 seconds counts as a failed
                    // attempt and moves on to the next one.
                    if (!Task.Run(() => { m_ixsavioDeviceManager.StartBleScan(); }).Wait(Constants.StartScanningTimeout))
                    {
                        continue;
                    }
                    PrintLog("Started scanning for stethoscope");

                    // Wait until it is connected or we time-out
                    const int connectTimeoutSec = 5;
                    const int waitMs = 100;
                    // A count of polls, not milliseconds: (5 * 1000) / 100 = 50 waits of 100 ms
                    // each. waitIdx ends equal to 50 only when every wait timed out.
                    const int waitCount = (connectTimeoutSec * 1000) / waitMs;
                    int waitIdx = 0;
                    for (waitIdx = 0; waitIdx < waitCount; ++waitIdx)
                    {
                        if (UserDisconnected())
                        {
                            // The scan is stopped before returning, so a cancelled connect does
                            // not leave the manager scanning.
                            Task.Run(() => { m_ixsavioDeviceManager.StopBleScan(); }).Wait(Constants.StopScanningTimeout);
                            return false;
                        }

                        // Detection is event based
                        if (m_stethoscopeDetectedEvent.WaitOne(waitMs))
                        {
                            break;
                        }
                    }

                    // Scanning stops before connecting, whether detection succeeded or timed out.
                    Task.Run(() => { m_ixsavioDeviceManager.StopBleScan(); }).Wait(Constants.StopScanningTimeout);

                    // If a time-post occurred, don't try to connect to the stethoscope
                    if (waitIdx == waitCount)
                    {
                        PrintLog($"Failed to get stethoscope to connect to after waiting for {connectTimeoutSec} seconds");
                        continue;
                    }

                    PrintLog("Successfully detected a stethoscope");
                    return true;
                }
                catch (Exception e)
                {
                    PrintException($"Reinitializing stethoscope. Exception occurred while waiting for a stethoscope to connect to: {e}");
                    // After an exception the manager is rebuilt, so the next attempt starts with
                    // fresh listeners and a cleared detection event.
                    InitializeIxsavioDeviceManager();
                }
            }

            // Reached after 3 failed attempts or after a user disconnect stopped the loop.
            PrintLog($"Failed to get stethoscope to connect to after {Constants.ReinitializeRetries} attempts");
            return false;
        }

        private void AddIxsavioDeviceManagerEventListeners()
        {
            if (m_ixsavioDeviceManager != null)
            {
                PrintLog("Add listeners for Ixsavio device manager events");

                m_ixsavioDeviceManager.AdapterConnectionStatusChanged += AdapterConnectionStatusChanged;
                m_ixsavioDeviceManager.IxsavioDeviceRemoved += IxsavioDeviceRemoved;
                m_ixsavioDeviceManager.IxsavioDeviceUpdated += IxsavioDeviceAddedOrUpdated; // Ixsavio documentation for IxsavioDeviceUpdated event says its the same as IxsavioDeviceAdded
                // Added and Updated share one handler, so a device already known to the manager
                // can still set the detection event.
                m_ixsavioDeviceManager.IxsavioDeviceAdded += IxsavioDeviceAddedOrUpdated;
            }
        }

        private void RemoveIxsavioDeviceManagerEventListeners()
        {
            if (m_ixsavioDeviceManager != null)
            {
                PrintLog("Remove listeners for Ixsavio device manager events");

                m_ixsavioDeviceManager.AdapterConnectionStatusChanged -= AdapterConnectionStatusChanged;
                m_ixsavioDeviceManager.IxsavioDeviceRemoved -= IxsavioDeviceRemoved;
                m_ixsavioDeviceManager.IxsavioDeviceUpdated -= IxsavioDeviceAddedOrUpdated;
                m_ixsavioDeviceManager.IxsavioDeviceAdded -= IxsavioDeviceAddedOrUpdated;
            }
        }

        private void AddStethoscopeEventListeners()
        {
            if (m_stethoscope != null)
            {
                PrintLog("Add listeners for stethoscope events");

                m_stethoscope.SampleRateUpdate += SampleRateUpdate;
                m_stethoscope.SequenceNumberError += SequenceNumberError;
                m_stethoscope.BatteryLevelChanged += BatteryLevelChanged;
                m_stethoscope.SignalLevelChanged += SignalLevelChanged;
                // Audio arrives through DeviceDataReceived once streaming is started, and it feeds
                // the capture thread.
                m_stethoscope.DeviceDataReceived += DeviceDataReceived;
            }
        }

        private void RemoveStethoscopeEventListeners()
        {
            if (m_stethoscope != null)
            {
                PrintLog("Remove listeners for stethoscope events");

                m_stethoscope.SampleRateUpdate -= SampleRateUpdate;
                m_stethoscope.SequenceNumberError -= SequenceNumberError;
                m_stethoscope.BatteryLevelChanged -= BatteryLevelChanged;
                m_stethoscope.SignalLevelChanged -= SignalLevelChanged;
                m_stethoscope.DeviceDataReceived -= DeviceDataReceived;
            }
        }

        /// <summary>
        /// Reads under the mutex, because StopConnecting and the Disconnected handler write it from
        /// other threads.
        /// </summary>
        private bool UserDisconnected()
        {
            lock (m_userDisconnectedMutex)
            {
                return m_userDisconnected;
            }
        }

        // Audio Capture Thread
        private bool StartAudioCaptureThread()
        {
            if (m_stethoscope == null)
            {
                PrintLog("Couldn't start stethoscope because it was null");
                return false;
            }

            bool hadException = false;
            int playIdx;
            // Up to 5 start attempts, each bounded to 5 seconds, with 200 ms between failures. A
            // success breaks out before the pause.
            for (playIdx = 0; playIdx < Constants.StartStreamingRetries && !m_userDisconnected; ++playIdx)
            {
                try
                {
                    const int waitSec = 5;
                    const int waitTimeoutMs = waitSec * 1000;
                    var playSuccess = m_stethoscope.StartStreamDataAsync().Wait(waitTimeoutMs);
                    if (playSuccess)
                    {
                        break; // start succeeded
                    }
                    PrintLog($"Failed to start streaming stethoscope data after waiting for {waitSec} seconds");
                }
                catch (Exception e)
                {
                    if (!hadException)
                    {
                        hadException = true;
                        PrintException($"Exception while calling stethoscope Play: {e}");
                    }
                    else
                    {
                        PrintLog($"Subsequent exception while calling stethoscope Play: {e}");
                    }
                }

                Thread.Sleep(Constants.RetryStartStreamingSleepDuration);
            }

            // Reaching 5 attempts means every start failed. A user disconnect also returns false,
            // but without the retry log.
            if (playIdx == Constants.StartStreamingRetries || m_userDisconnected) // failed to start so disconnect
            {
                if (!m_userDisconnected)
                {
                    PrintLog($"Failed calling stethoscope Play after {Constants.StartStreamingRetries} retries");
                }
                // Returning false here leaves no capture thread created.
                return false;
            }

            try
            {
                // Start thread to send audio
                m_audioCaptureThread = new AudioCaptureThread();
                // The capture thread receives the read callbacks as they are set at this moment;
                // setting them later does not affect a running thread.
                m_audioCaptureThread.Start(m_stethoscopeReadDataCallback, m_stethoscopeReadDataStoppedCallback);
            }
            catch (Exception e)
            {
                PrintException($"Exception while creating audio capture thread: {e}");
            }

            // Returns true once streaming has started, even if creating the capture thread threw.
            return true;
        }

        private bool StopAudioCaptureThread()
        {
            // Stop send thread
            try 
            {
                if (m_audioCaptureThread != null)
                {
                    // Blocks until the thread has stopped, so no more audio is forwarded before
                    // streaming stops.
                    m_audioCaptureThread.Stop(notify: true);
                }
            }
            catch (Exception e)
            {
                PrintException($"Exception while stopping audio capture thread: {e}");
            }

            try 
            {
                if (m_stethoscope != null)
                {
                    // The Ixsavio example calls StopAsync, but officially Ixsavio says to use StopStreamingDataAsync to stop
                    // streaming the stethoscope's data.
                    const int waitSec = 5;
                    const int waitTimeoutMs = waitSec * 1000;
                    // Bounded to 5 seconds; a timeout is only logged and still counts as success.
                    var stopSuccess = m_stethoscope.StopStreamingDataAsync().Wait(waitTimeoutMs);
                    if (!stopSuccess)
                    {
                        PrintLog($"Failed to stop streaming stethoscope data after waiting for {waitSec} seconds");
                    }
                }
                else
                {
                    PrintLog("Couldn't stop stethoscope because it was null");
                }
            }
            catch (Exception e)
            {
                PrintException($"Exception while stopping streaming audio capture data: {e}");
                return false;
            }

            return true;
        }

        private void ResetCallbacks()
        {
            // Zero means no callback. Every helper below checks for zero before calling, so a
            // reset silences all output to the host.
            m_stethoscopeLogCallback = IntPtr.Zero;
            m_stethoscopeFatalErrorCallback = IntPtr.Zero;
            m_stethoscopeExceptionCallback = IntPtr.Zero;
            m_stethoscopeUnhandledExceptionCallback = IntPtr.Zero;
            m_stethoscopeBatteryLevelChangedCallback = IntPtr.Zero;
            m_stethoscopeSignalLevelChangedCallback = IntPtr.Zero;
            m_stethoscopeSignalLevelSupportedCallback = IntPtr.Zero;
            m_stethoscopeSampleRateChangedCallback = IntPtr.Zero;
            m_stethoscopeUpdateNameCallback = IntPtr.Zero;
            m_stethoscopeUpdateListCallback = IntPtr.Zero;
            m_stethoscopeReadDataCallback = IntPtr.Zero;
            m_stethoscopeReadDataStoppedCallback = IntPtr.Zero;
        }

        // Helper functions
        private void UpdateName(string name)
        {
            if (m_stethoscopeUpdateNameCallback != IntPtr.Zero)
            {
                // The length is passed alongside the string so the native side does not need to
                // find its end.
                Marshal.GetDelegateForFunctionPointer<StringCallbackDelegate>(m_stethoscopeUpdateNameCallback)(name, name.Length);
            }
        }
        private void UpdateList(string id, string name, bool addDevice)
        {
            if (m_stethoscopeUpdateListCallback != IntPtr.Zero)
            {
                Marshal.GetDelegateForFunctionPointer<UpdateListCallbackDelegate>(m_stethoscopeUpdateListCallback)(id, id.Length, name, name.Length, addDevice);
            }
        }
        private void PrintLog(string message)
        {
            if (m_stethoscopeLogCallback != IntPtr.Zero)
            {
                Marshal.GetDelegateForFunctionPointer<StringCallbackDelegate>(m_stethoscopeLogCallback)(message, message.Length);
            }
        }
        private void FatalError(string message)
        {
            if (m_stethoscopeFatalErrorCallback != IntPtr.Zero)
            {
                Marshal.GetDelegateForFunctionPointer<StringCallbackDelegate>(m_stethoscopeFatalErrorCallback)(message, message.Length);
            }
        }
        private void PrintException(string message)
        {
            if (m_stethoscopeExceptionCallback != IntPtr.Zero)
            {
                Marshal.GetDelegateForFunctionPointer<StringCallbackDelegate>(m_stethoscopeExceptionCallback)(message, message.Length);
            }
        }
        private void UnhandledException(string message)
        {
            if (m_stethoscopeUnhandledExceptionCallback != IntPtr.Zero)
            {
                Marshal.GetDelegateForFunctionPointer<StringCallbackDelegate>(m_stethoscopeUnhandledExceptionCallback)(message, message.Length);
            }
        }

        // Device event listeners
        // Device manager events
        private void Disconnected(object sender, EventArgs disconnectEvent)
        {
            // May run on an SDK thread while Connect or Disconnect run elsewhere.
            m_isConnected = false;
            PrintLog("Stethoscope was disconnected");

            // If the user asked to disconnect or is connection, we don't want to cleanup the stethoscope
            // as this will make signals vanish and callbacks try to run causing crashes
            if (!UserDisconnected())
            {
                // If we are trying to find a device, stop trying
                StopConnecting();

                // Unexpected disconnect always has to be considered a fatal error that causes the app to exit
                FatalError("Stethoscope was disconnected unexpectedly");

                // Clean up stethoscope - nothing else can be done with it if it's unexpectedly disconnected
                try 
                {
                    if (m_stethoscope != null)
                    {
                        RemoveStethoscopeEventListeners();
                        m_stethoscope.Disconnected -= Disconnected;
                        m_stethoscope.Close();
                        m_stethoscope.Dispose();
                        m_stethoscope = null;
                    }
                }
                catch (Exception e)
                {
                    PrintException($"Exception while closing the stethoscope: {e}");
                }

                // Garbage collect stethoscope after unexpected disconnect
                try
                {
                    GC.Collect();
                }
                catch (Exception e)
                {
                    PrintException($"Exception while garbage collecting the stethoscope: {e}");
                }
            }

            try
            {
                // In case the UnhandledException handler is triggered
                if (m_stethoscope != null)
                {
                    m_stethoscope.Disconnected -= Disconnected; 
                }
            }
            catch (Exception e)
            {
                PrintException($"Exception while disconnecting from the Disconnected signal: {e}");
            } 
        }

        private void AdapterConnectionStatusChanged(object sender, AdapterConnectionStateChangedEventArgs e) 
        {
            // Updated when BLE adapter is connected
            PrintLog($"Adapter status changed. IsConnected: {e.IsConnected}");
        }

        private void IxsavioDeviceRemoved(object sender, DevicesChangedEventArgs e) 
        {
            // Updated when device willdisconnect, device become unavailable, or device deleted bond
            PrintLog($"Stethoscope is no longer available. Id: {e.IxsavioDevice.Id} Name: {e.IxsavioDevice.Name} IsPaired: {e.IxsavioDevice.IsPaired} IsConnectable: {e.IxsavioDevice.IsConnectable}");
            // Removals go to the host list only while it is being populated through StartScanning.
            if (m_isScanningExternally)
            {
                UpdateList(e.IxsavioDevice.Id, e.IxsavioDevice.Name, false);
            }
        }

        private void IxsavioDeviceAddedOrUpdated(object sender, DevicesChangedEventArgs e) 
        {
            // Updated when device becomes discoverable or updated (it's rssi or other details)
            PrintLog($"Stethoscope is now available due to add or update. Id: {e.IxsavioDevice.Id} Name: {e.IxsavioDevice.Name} IsPaired: {e.IxsavioDevice.IsPaired} IsConnectable: {e.IxsavioDevice.IsConnectable}");
            if (e.IxsavioDevice.IsConnectable)
            {
                // Update ID to a connectable device (no matter what it is at this point)
                if (m_stethoscopeId.Length == 0 || e.IxsavioDevice.Id == m_stethoscopeId)
                {
                    // This value lets ConnectToFirstAvailable accept this device even if
                    // IsConnectable later reads false.
                    m_connectableId = e.IxsavioDevice.Id;
                    // The null check covers events that arrive before Initialize has created the
                    // detection event.
                    m_stethoscopeDetectedEvent?.Set();
                }
            }

            // Send information to app's search stethoscope list.
            // Note that Unity hangs when trying to access the list when updating it in a callback
            if (m_isScanningExternally && e.IxsavioDevice.IsConnectable)
            {
                UpdateList(e.IxsavioDevice.Id, e.IxsavioDevice.Name, true);
            }
        }

        private void SampleRateUpdate(object sender, SampleRateUpdateEventArgs e) 
        {
            if (m_stethoscopeSampleRateChangedCallback != IntPtr.Zero)
            {
                // Forwarded only when the host has set a callback; otherwise the rate is dropped.
                Marshal.GetDelegateForFunctionPointer<IntCallbackDelegate>(m_stethoscopeSampleRateChangedCallback)(e.SamplesPerSecond);
            }
        }

        private void BatteryLevelChanged(object sender, BatteryLevelChangedEventArgs batteryEvent)
        {
            if (m_stethoscopeBatteryLevelChangedCallback != IntPtr.Zero)
            {
                Marshal.GetDelegateForFunctionPointer<IntCallbackDelegate>(m_stethoscopeBatteryLevelChangedCallback)(batteryEvent.Level);
            }
        }

        private void SignalLevelChanged(object sender, SignalLevelChangedEventArgs signalEvent) 
        {
            if (m_stethoscopeSignalLevelChangedCallback != IntPtr.Zero)
            {
                Marshal.GetDelegateForFunctionPointer<IntCallbackDelegate>(m_stethoscopeSignalLevelChangedCallback)(signalEvent.SignalLevel);
            }
        }

        // Device events
        private void SequenceNumberError(object sender, SequenceNumberErrorEventArgs errorEvent) 
        {
            // Sequence errors are only logged as the running total reported by the SDK.
            string error = $"Sequence Error: {errorEvent.TotalSequenceNumberErrors}";
            PrintLog(error);
        }

        // Audio capture
        private void DeviceDataReceived(object sender, IxsavioDeviceDataReceivedEventArgs deviceDataReceivedEvent) 
        {
            // This callback is thrown at least every 20ms (50Hz). It may be different when using earlier Ixsavio firmware versions or an Ixsavio Duo.
            // Data that arrives once streaming has started but before the capture thread is created is dropped.
            m_audioCaptureThread?.InsertAudio(deviceDataReceivedEvent.Data.StethoscopeData);
        }
    }
}
