/*
 * Implements the Ixsavio SDK's Bluetooth LE abstractions over Windows.Devices.Bluetooth as four
 * wrappers: adapter, device, GATT service and GATT characteristic. Start does no scanning; it
 * raises the adapter's connection and discovery events for the address held in RobotBleConfig, and
 * CreateBleDeviceAsync then opens that address directly. Each wrapper hands out the next level
 * down, and every WinRT lookup uses uncached mode so answers come from the device rather than the
 * system cache. WinRT results become SDK forms in ContinueWith continuations, where a non-Success
 * status either faults the task or, for single-UUID lookups, yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Ble.Core.Exceptions;
using Ixsavio.Sdk.Core;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace EvbeRia
{
    /// <summary>
    /// IBleAdapter that reaches the stethoscope through Windows.Devices.Bluetooth
    /// directly by its address instead of scanning. Installed over
    /// BleAdapterFactory's CreateNativeAdapter by RobotBleAdapterInstaller.
    /// </summary>
    internal sealed class RobotBleAdapter : IBleAdapter
    {
        /// <summary>
        /// Starts at the enum's default value. Start treats only Started and EnumerationCompleted
        /// as already running, so a fresh adapter can always be started.
        /// </summary>
        private BleAdapterStatus _status;
        /// <summary>
        /// Set true by Start and false by Stop; it tracks the adapter's own state, not any device
        /// link.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Only Start and Dispose read this flag.
        /// </summary>
        private bool _disposed;

        public BleAdapterStatus Status { get { return _status; } }
        public bool IsConnected { get { return _isConnected; } }
        /// <summary>
        /// Reports Native, the same kind as the CreateNativeAdapter slot that
        /// RobotBleAdapterInstaller fills.
        /// </summary>
        public BleAdapterType AdapterType { get { return BleAdapterType.Native; } }

        public event EventHandler<BleDeviceAddedEventArgs> Added;
        public event EventHandler<EventArgs> EnumerationCompleted;
        public event EventHandler<EventArgs> Stopped;
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        // Never raised by this adapter.
        public event EventHandler<BleDeviceAddedEventArgs> Removed;
        /// <summary>
        /// Also never raised by this adapter.
        /// </summary>
        public event EventHandler<BleDeviceAddedEventArgs> Updated;

        public void Start()
        {
            // Disposal is checked before status because Dispose leaves the status Stopped, which
            // would otherwise let Start run the whole sequence again.
            if (_disposed) throw new ObjectDisposedException("RobotBleAdapter");
            // Default, Stopping and Stopped statuses fall through, so Start after Stop raises
            // ConnectionStateChanged and Added a second time.
            if (_status == BleAdapterStatus.Started || _status == BleAdapterStatus.EnumerationCompleted)
            {
                RobotBleConfig.Log("RobotBleAdapter: Start() called while already " + _status + "; ignoring");
                return;
            }

            // Report the adapter as started and announce the configured target
            // as if a scan had discovered it.
            _status = BleAdapterStatus.Started;
            // Set before the event fires so a handler reading IsConnected already sees true.
            _isConnected = true;
            // The delegate is copied to a local so a handler unsubscribing between the null check
            // and the call cannot cause a null invocation.
            var conn = ConnectionStateChanged;
            if (conn != null) conn(this, new ConnectionStateChangedEventArgs(true));
            RobotBleConfig.Log("RobotBleAdapter: adapter Started");

            // Read on each Start, so changing the configured address between Stop and Start
            // changes the device announced.
            string addr = RobotBleConfig.TargetDeviceAddress;
            if (!string.IsNullOrEmpty(addr))
            {
                string name = RobotBleConfig.TargetDeviceName;
                // The address string goes into the advertisement unchanged, in whichever separator
                // form was configured.
                var ad = new BleDeviceAdvertisement(addr, name, true, false, true);
                RobotBleConfig.Log("RobotBleAdapter: synthesizing Added for " + addr + " as \"" + name + "\"");
                var added = Added;
                // Added is raised synchronously on the caller's thread, before
                // EnumerationCompleted.
                if (added != null) added(this, new BleDeviceAddedEventArgs(ad));
            }
            else
            {
                RobotBleConfig.Log("RobotBleAdapter: TargetDeviceAddress not set - no Added event fired");
            }

            // The status is set before EnumerationCompleted is raised, so a handler that calls Start
            // again gets the "already running" path.
            _status = BleAdapterStatus.EnumerationCompleted;
            var enumCompleted = EnumerationCompleted;
            if (enumCompleted != null) enumCompleted(this, EventArgs.Empty);
        }

        public void Stop()
        {
            // Only Stopped returns early, so Stop on a never-started adapter still raises
            // ConnectionStateChanged(false) and Stopped.
            if (_status == BleAdapterStatus.Stopped) return;
            // Leaves any created device alone: no scan was ever started.
            _status = BleAdapterStatus.Stopping;
            _isConnected = false;
            var conn = ConnectionStateChanged;
            if (conn != null) conn(this, new ConnectionStateChangedEventArgs(false));
            var evt = Stopped;
            if (evt != null) evt(this, EventArgs.Empty);
            _status = BleAdapterStatus.Stopped;
            RobotBleConfig.Log("RobotBleAdapter: adapter Stopped");
        }

        /// <summary>
        /// The device is created whether or not Start ran. ParseAddress throws synchronously for an
        /// empty or non-hex id, before any task exists; for example "AA:BB:CC:DD:EE:FF" becomes
        /// "AABBCCDDEEFF" and then 0xAABBCCDDEEFF.
        /// </summary>
        public Task<IBleDevice> CreateBleDeviceAsync(string deviceId, bool checkEnumerated = true)
        {
            ulong addr = RobotBleConfig.ParseAddress(deviceId);
            RobotBleConfig.Log("RobotBleAdapter: CreateBleDeviceAsync(" + deviceId + ") -> FromBluetoothAddressAsync");
            // A fault in the lookup faults the returned task with the original exception.
            return BluetoothLEDevice.FromBluetoothAddressAsync(addr).AsTask()
                .ContinueWith<IBleDevice>(t =>
                {
                    var winrtDevice = t.GetAwaiter().GetResult();
                    // FromBluetoothAddressAsync yields null when no device is known at that
                    // address; that faults the task with the id exactly as passed in.
                    if (winrtDevice == null) throw new BleDeviceNotFoundException(deviceId);
                    // Each call builds a new wrapper that owns its native device and releases it
                    // on Dispose.
                    return new RobotBleDevice(winrtDevice);
                });
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // Raises ConnectionStateChanged(false) and Stopped unless the adapter is already
            // Stopped.
            Stop();
        }
    }

    /// <summary>
    /// IBleDevice over a native BluetoothLEDevice. Pairing is left to the
    /// system; ConnectAsync only makes a GATT round-trip to wake the link.
    /// </summary>
    internal sealed partial class RobotBleDevice : IBleDevice
    {
        /// <summary>
        /// Bounds only the wait in WakeUpLink; the GATT call itself is not cancelled and may finish
        /// later.
        /// </summary>
        private const int WakeUpTimeoutMs = 8000;

        private readonly BluetoothLEDevice _device;
        private bool _disposed;
        /// <summary>
        /// Kept in a field so Dispose can unsubscribe the same delegate instance it added.
        /// </summary>
        private TypedEventHandler<BluetoothLEDevice, object> _statusHandler;

        public RobotBleDevice(BluetoothLEDevice device)
        {
            _device = device ?? throw new ArgumentNullException("device");
            _statusHandler = (sender, args) =>
            {
                // Any status other than Connected is reported as disconnected; sender is read
                // rather than _device, and the event is raised on whatever thread WinRT uses.
                bool connected = sender.ConnectionStatus == BluetoothConnectionStatus.Connected;
                var evt = ConnectionStateChanged;
                if (evt != null) evt(this, new ConnectionStatusEventArgs(connected));
            };
            _device.ConnectionStatusChanged += _statusHandler;
        }

        /// <summary>
        /// Built from the numeric address, so it is always upper-case with colons and may differ in
        /// form from the id given to CreateBleDeviceAsync.
        /// </summary>
        public string Id { get { return FormatAddress(_device.BluetoothAddress); } }
        public bool IsConnected { get { return _device.ConnectionStatus == BluetoothConnectionStatus.Connected; } }
        public bool SignalLevelSupported { get { return false; } }
        /// <summary>
        /// A null native name is reported as an empty string.
        /// </summary>
        public string Name { get { return _device.Name ?? string.Empty; } }

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStateChanged;
        // Never raised: signal level is not supported.
        public event EventHandler<SignalLevelChangedEventArgs> SignalLevelChanged;

        public Task PairAsync()
        {
            return Task.CompletedTask;
        }

        public Task ConnectAsync(bool encryptConnection = false)
        {
            // WakeUpLink catches every exception, so the returned task always succeeds and a
            // caller cannot learn from it whether the link came up.
            return Task.Run(WakeUpLink);
        }

        private void WakeUpLink()
        {
            // Best effort: failures and timeouts are only logged.
            try
            {
                var task = _device.GetGattServicesAsync(BluetoothCacheMode.Uncached).AsTask();
                // Blocking here is acceptable because this runs on a thread-pool thread; a faulted
                // lookup throws AggregateException from Wait, which the catch below logs.
                if (task.Wait(WakeUpTimeoutMs))
                {
                    // The result is only logged; neither its status nor its services are kept.
                    var r = task.Result;
                    RobotBleConfig.Log("RobotBleAdapter: ConnectAsync GetGattServicesAsync " +
                        string.Format("returned Status={0}, Services={1}", r.Status, r.Services.Count));
                }
                else
                {
                    RobotBleConfig.Log("RobotBleAdapter: ConnectAsync GetGattServicesAsync did not " +
                        string.Format("complete within {0}ms; returning to wrapper retry", WakeUpTimeoutMs));
                }
            }
            catch (Exception ex)
            {
                RobotBleConfig.Log("RobotBleAdapter: ConnectAsync GetGattServicesAsync threw: " + ex.Message);
            }
        }

        /// <summary>
        /// Each call returns fresh wrappers around newly fetched services.
        /// </summary>
        public Task<IReadOnlyList<IGattService>> GetGattServicesAsync()
        {
            // Any status other than Success faults the task with that status in the message. As in
            // the other lookups, a fault in the WinRT call itself faults the task with its exception.
            return _device.GetGattServicesAsync(BluetoothCacheMode.Uncached).AsTask()
                .ContinueWith<IReadOnlyList<IGattService>>(t =>
                {
                    var r = t.GetAwaiter().GetResult();
                    if (r.Status != GattCommunicationStatus.Success)
                        throw new Exception(string.Format("GetGattServicesAsync failed: {0}", r.Status));
                    // ToList materializes the sequence so the returned list is fixed and the
                    // wrappers are built once.
                    return r.Services.Select(s => (IGattService)new RobotGattService(s)).ToList();
                });
        }

        /// <summary>
        /// Returns null rather than faulting on a non-Success status or no match, and takes the
        /// first service when several share the UUID.
        /// </summary>
        public Task<IGattService> GetGattServiceAsync(Guid uuid)
        {
            return _device.GetGattServicesForUuidAsync(uuid, BluetoothCacheMode.Uncached).AsTask()
                .ContinueWith<IGattService>(t =>
                {
                    var r = t.GetAwaiter().GetResult();
                    if (r.Status != GattCommunicationStatus.Success || r.Services.Count == 0) return null;
                    return new RobotGattService(r.Services[0]);
                });
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // The status handler is removed before the native device is released, so no
            // connection event reaches the SDK afterwards. Exceptions are swallowed so that
            // Dispose cannot throw.
            try { _device.ConnectionStatusChanged -= _statusHandler; } catch { }
            try { _device.Dispose(); } catch { }
        }

        /// <summary>
        /// On a little-endian machine GetBytes puts the least significant byte first, so bytes 5 to
        /// 0 give the 48-bit address most significant first and the top two bytes are dropped:
        /// 0xAABBCCDDEEFF becomes "AA:BB:CC:DD:EE:FF".
        /// </summary>
        private static string FormatAddress(ulong addr)
        {
            var b = BitConverter.GetBytes(addr);
            return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                b[5], b[4], b[3], b[2], b[1], b[0]);
        }
    }

    internal sealed class RobotGattService : IGattService
    {
        /// <summary>
        /// Owned by this wrapper and released in Dispose.
        /// </summary>
        private readonly GattDeviceService _service;
        private bool _disposed;

        public RobotGattService(GattDeviceService service)
        {
            _service = service ?? throw new ArgumentNullException("service");
        }

        public Guid Uuid { get { return _service.Uuid; } }
        /// <summary>
        /// Reported as Recognized regardless of the UUID.
        /// </summary>
        public GattServiceUuidType ServiceType { get { return GattServiceUuidType.Recognized; } }

        public Task<IReadOnlyList<IGattCharacteristic>> GetGattCharacteristicsAsync()
        {
            // A non-Success status faults the task with that status in its message; each call
            // builds new characteristic wrappers.
            return _service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached).AsTask()
                .ContinueWith<IReadOnlyList<IGattCharacteristic>>(t =>
                {
                    var r = t.GetAwaiter().GetResult();
                    if (r.Status != GattCommunicationStatus.Success)
                        throw new Exception(string.Format("GetCharacteristicsAsync failed: {0}", r.Status));
                    return r.Characteristics.Select(c => (IGattCharacteristic)new RobotGattCharacteristic(c)).ToList();
                });
        }

        public Task<IGattCharacteristic> GetGattCharacteristicAsync(Guid uuid)
        {
            // Like the service lookup by UUID: null on failure or no match, otherwise the first
            // characteristic found.
            return _service.GetCharacteristicsForUuidAsync(uuid, BluetoothCacheMode.Uncached).AsTask()
                .ContinueWith<IGattCharacteristic>(t =>
                {
                    var r = t.GetAwaiter().GetResult();
                    if (r.Status != GattCommunicationStatus.Success || r.Characteristics.Count == 0) return null;
                    return new RobotGattCharacteristic(r.Characteristics[0]);
                });
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try { _service.Dispose(); } catch { }
        }
    }

    internal sealed partial class RobotGattCharacteristic : IGattCharacteristic
    {
        private readonly GattCharacteristic _characteristic;
        /// <summary>
        /// Named in full because the Ixsavio SDK also has a GattValueChangedEventArgs type.
        /// </summary>
        private TypedEventHandler<GattCharacteristic, Windows.Devices.Bluetooth.GenericAttributeProfile.GattValueChangedEventArgs> _winrtHandler;
        /// <summary>
        /// Set only in the continuation after the descriptor write succeeds, and cleared at the
        /// start of DisableNotificationAsync before its write.
        /// </summary>
        private bool _notifying;
        private bool _disposed;

        public RobotGattCharacteristic(GattCharacteristic characteristic)
        {
            _characteristic = characteristic ?? throw new ArgumentNullException("characteristic");
        }

        public Guid Uuid { get { return _characteristic.Uuid; } }
        public string UserDescription { get { return _characteristic.UserDescription ?? string.Empty; } }
        /// <summary>
        /// Reported as Recognized regardless of the UUID.
        /// </summary>
        public GattCharacteristicUuidType CharacteristicType { get { return GattCharacteristicUuidType.Recognized; } }
        /// <summary>
        /// Mapped afresh on each read from the native flags.
        /// </summary>
        public BleGattCharacteristicProperties CharacteristicProperties { get { return MapProperties(_characteristic.CharacteristicProperties); } }

        public event EventHandler<Ixsavio.Sdk.Ble.Core.GattValueChangedEventArgs> ValueChanged;

        public Task<byte[]> ReadValueAsync()
        {
            return _characteristic.ReadValueAsync(BluetoothCacheMode.Uncached).AsTask()
                .ContinueWith<byte[]>(t =>
                {
                    var r = t.GetAwaiter().GetResult();
                    if (r.Status != GattCommunicationStatus.Success)
                        throw new Exception(string.Format("ReadValueAsync failed: {0}", r.Status));
                    // An empty or null value comes back as an empty array, never null.
                    return BufferToBytes(r.Value);
                });
        }

        public Task WriteValueAsync(byte[] buffer, bool writeWithoutResponse)
        {
            // The bytes are copied into a new WinRT buffer, which DetachBuffer hands to the write
            // call.
            var writer = new DataWriter();
            writer.WriteBytes(buffer);
            var option = writeWithoutResponse ? GattWriteOption.WriteWithoutResponse : GattWriteOption.WriteWithResponse;
            return _characteristic.WriteValueAsync(writer.DetachBuffer(), option).AsTask()
                .ContinueWith(t =>
                {
                    // A non-Success status faults the returned task with that status in its
                    // message.
                    var status = t.GetAwaiter().GetResult();
                    if (status != GattCommunicationStatus.Success)
                        throw new Exception(string.Format("WriteValueAsync failed: {0}", status));
                });
        }

        public Task EnableNotificationAsync(bool withAcknowledge = false)
        {
            // A second call while notifying adds no handler. A handler left by a call whose
            // descriptor write failed is replaced, not added to.
            if (_notifying) return Task.CompletedTask;
            if (_winrtHandler != null) _characteristic.ValueChanged -= _winrtHandler;
            // A new lambda each time, so a later unsubscribe removes exactly this one.
            _winrtHandler = (sender, args) =>
            {
                var evt = ValueChanged;
                // With no SDK subscribers the value is not copied at all.
                if (evt == null) return;
                byte[] v = BufferToBytes(args.CharacteristicValue);
                // The WinRT timestamp is passed through unchanged alongside the copied bytes.
                evt(this, new Ixsavio.Sdk.Ble.Core.GattValueChangedEventArgs(args.Timestamp, v));
            };
            _characteristic.ValueChanged += _winrtHandler;
            // withAcknowledge true selects Indicate, whose values the client acknowledges; false
            // selects Notify.
            var cccd = withAcknowledge
                ? GattClientCharacteristicConfigurationDescriptorValue.Indicate
                : GattClientCharacteristicConfigurationDescriptorValue.Notify;
            // The handler is attached before the descriptor write, so values the device sends as
            // soon as the write lands already reach it.
            return _characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(cccd).AsTask()
                .ContinueWith(p =>
                {
                    var status = p.GetAwaiter().GetResult();
                    if (status != GattCommunicationStatus.Success)
                        throw new Exception(string.Format("EnableNotificationAsync failed: {0}", status));
                    _notifying = true;
                });
        }

        public Task DisableNotificationAsync(bool withAcknowledge = false)
        {
            // Returns at once unless notifications were enabled; otherwise the handler is removed
            // and the descriptor is written back to None.
            if (!_notifying) return Task.CompletedTask;
            // State is cleared before the write, and the empty continuation makes the returned
            // task succeed even if writing None fails.
            _notifying = false;
            _characteristic.ValueChanged -= _winrtHandler;
            _winrtHandler = null;
            return _characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.None).AsTask()
                .ContinueWith(q => { });
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // Only the handler is removed: the characteristic belongs to its service, which
            // releases it.
            if (_winrtHandler != null)
            {
                try { _characteristic.ValueChanged -= _winrtHandler; } catch { }
                _winrtHandler = null;
            }
        }

        private static byte[] BufferToBytes(IBuffer buffer)
        {
            // Returns a new empty array rather than null, so callers can always take Length.
            if (buffer == null || buffer.Length == 0) return new byte[0];
            var reader = DataReader.FromBuffer(buffer);
            // Sized to buffer.Length so ReadBytes copies the whole buffer from its start in one
            // call.
            byte[] bytes = new byte[buffer.Length];
            reader.ReadBytes(bytes);
            return bytes;
        }

        private static BleGattCharacteristicProperties MapProperties(GattCharacteristicProperties wp)
        {
            BleGattCharacteristicProperties p = BleGattCharacteristicProperties.None;
            if ((wp & GattCharacteristicProperties.Broadcast) != 0) p |= BleGattCharacteristicProperties.Broadcast;
            if ((wp & GattCharacteristicProperties.Read) != 0) p |= BleGattCharacteristicProperties.Read;
            if ((wp & GattCharacteristicProperties.WriteWithoutResponse) != 0) p |= BleGattCharacteristicProperties.WriteWithoutResponse;
            if ((wp & GattCharacteristicProperties.Write) != 0) p |= BleGattCharacteristicProperties.Write;
            if ((wp & GattCharacteristicProperties.Notify) != 0) p |= BleGattCharacteristicProperties.Notify;
            if ((wp & GattCharacteristicProperties.Indicate) != 0) p |= BleGattCharacteristicProperties.Indicate;
            if ((wp & GattCharacteristicProperties.AuthenticatedSignedWrites) != 0) p |= BleGattCharacteristicProperties.AuthenticatedSignedWrites;
            if ((wp & GattCharacteristicProperties.ExtendedProperties) != 0) p |= BleGattCharacteristicProperties.ExtendedProperties;
            if ((wp & GattCharacteristicProperties.ReliableWrites) != 0) p |= BleGattCharacteristicProperties.ReliableWrites;
            if ((wp & GattCharacteristicProperties.WritableAuxiliaries) != 0) p |= BleGattCharacteristicProperties.WritableAuxiliaries;
            return p;
        }
    }
}
