using System;
using System.Collections.Generic;
using System.Linq;
using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Ble.Core.Exceptions;
using Ixsavio.Sdk.Core;
using Ixsavio.Sdk.Core.Filters;
using Ixsavio.Sdk.Ecg;
using Ixsavio.Sdk.Features;
using Serilog;

namespace Ixsavio.Sdk
{
    /// <inheritdoc/>

    public class IxsavioDeviceManager : IIxsavioDeviceManager, IDisposable, ILineFrequency, IIxsavioDeviceContainer
    {
        private readonly INativeFilterFactory nativeFilterFactory;
        private readonly IBleAdapterFactory bleAdapterFactory;
        private readonly List<BaseIxsavioDevice> devices;
        private readonly object adapterLock;
        private bool isDisposed;
        internal const string IxsavioDevicePrefix = "Ixsavio";
        internal const string IxsavioDeviceCore = "Core";
        internal const string IxsavioDeviceDuo = "Duo";
        #region Events

        /// <summary>
        /// Indicates the state changed of the <see cref="IBleAdapter"/>
        /// </summary>
        public event EventHandler<AdapterConnectionStateChangedEventArgs> AdapterConnectionStatusChanged;
        /// <summary>
        /// The handler is triggered when a Ixsavio device (<see cref="IIxsavioDevice"/>) is updated.
        /// </summary>
        public event EventHandler<DevicesChangedEventArgs> IxsavioDeviceUpdated;
        /// <summary>
        /// The handler is triggered when a Ixsavio device (<see cref="IIxsavioDevice"/>) is removed.
        /// </summary>
        public event EventHandler<DevicesChangedEventArgs> IxsavioDeviceRemoved;
        /// <summary>
        /// The handler is triggered when a Ixsavio device (<see cref="IIxsavioDevice"/>) is added to device list.
        /// </summary>
        public event EventHandler<DevicesChangedEventArgs> IxsavioDeviceAdded;

        #endregion
        /// <summary>
        /// Gets the fixed collection of <see cref="IIxsavioDevice"/>.
        /// </summary>
        public IReadOnlyList<IIxsavioDevice> Devices
        {
            // Callers get a copy taken under the lock, so adapter handlers adding or removing
            // devices later do not change it.
            get
            {
                lock (this.devices)
                {
                    return this.devices.ToArray();
                }
            }
        }
        /// <summary>
        /// Gets the state of <see cref="IIxsavioDeviceManager"/>.
        /// </summary>
        public IxsavioDeviceManagerState State { get; internal set; }

        /// <summary>
        /// Initializes a new instance (constructor with no parameters) of the <see cref="IxsavioDeviceManager"/> class.
        /// </summary>
        public IxsavioDeviceManager() : this(BleAdapterFactory.Instance, new NativeFilterResolver()) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IxsavioDeviceManager"/> class.
        /// </summary>
        /// <param name="bleAdapterFactory">The <see cref="IBleAdapterFactory"/> interface.</param>
        /// <param name="nativeFilterFactory">The <see cref="INativeFilterFactory"/> interface.</param>
        internal IxsavioDeviceManager(IBleAdapterFactory bleAdapterFactory, INativeFilterFactory nativeFilterFactory)
        {
            this.bleAdapterFactory = bleAdapterFactory ?? throw new ArgumentNullException(nameof(bleAdapterFactory));
            this.nativeFilterFactory = nativeFilterFactory ?? throw new ArgumentNullException(nameof(nativeFilterFactory));
            this.adapterLock = new object();
            this.devices = new List<BaseIxsavioDevice>();
        }

        /// <summary>
        /// This is the default until a caller sets LineFrequency. It affects only devices created
        /// afterwards.
        /// </summary>
        private LineFrequency lineFrequency = LineFrequency.SixtyHertz;

        /// <summary>
        /// Gets or sets the power line frequency used for filtering.
        /// </summary>
        public LineFrequency LineFrequency { get => this.lineFrequency; set => this.lineFrequency = value; }
        /// <inheritdoc/>
        public void StartBleScan()
        {
            // The operation runs through ExecuteOperation with the given failure message. How
            // errors surface is decided there.
            OperationExceptionHandler.ExecuteOperation("IxsavioDeviceManager", StartBleScanOperationAction, true, "Start Bluetooth Scan Failed!");
        }
        /// <inheritdoc/>
        public void StopBleScan()
        {
            OperationExceptionHandler.ExecuteOperation("IxsavioDeviceManager", StopBleScanOperationAction, true, "Stop Bluetooth Scan Failed!");
        }
        /// <summary>
        /// Creates a new instance (concrete instance) of the <see cref="IIxsavioDevice"/> interface.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="deviceType">The <see cref="IxsavioDeviceType"/> type.</param>
        /// <returns>The newly created instance (concrete instance) of the <see cref="IIxsavioDevice"/> interface.</returns>
        public IIxsavioDevice CreateIxsavioDevice(string deviceId, IxsavioDeviceType deviceType)
        {
            IIxsavioDevice createdIxsavioDevice = null;
            OperationExceptionHandler.ExecuteOperation("IxsavioDeviceManager", delegate
            {
                // The adapter is created lazily on first use, so a device can be built before any
                // scan has started. The adapter lock keeps this step from running at the same time
                // as start or stop.
                lock (this.adapterLock)
                {
                    if (this.ActiveAdapter == null)
                    {
                        this.ActiveAdapter = SetupBleAdapter(this.bleAdapterFactory);
                    }

                    // LineFrequency is read once, here. Changing it later does not reach a filter
                    // that already exists.
                    createdIxsavioDevice = CreateIxsavioDevice(deviceId, deviceType, LineFrequency);
                }
            }, true, "Create Device Failed!");

            return createdIxsavioDevice;
        }
        /// <summary>
        /// Removes the specified <see cref="IIxsavioDevice"/> from device list.
        /// </summary>
        /// <param name="device">The <see cref="IIxsavioDevice"/> interface.</param>
        public void Remove(IIxsavioDevice device)
        {
            OperationExceptionHandler.ExecuteOperation("IxsavioDeviceManager", delegate
            {
                lock (this.devices)
                {
                    // Reads device.Id before the type check, so a null device throws inside
                    // ExecuteOperation.
                    Log.Information("Removing " + device.Id + " from BleView...");
                    // Only devices of the concrete base type can be in the list. Any other
                    // implementation is logged and left alone, and no removal event is raised.
                    if (device is BaseIxsavioDevice ixsavioDevice)
                    {
                        this.devices.Remove(ixsavioDevice);
                    }
                }

            }, true, "Remove Operation Failed!");
        }

        /// <summary>
        /// Anything that is not Core or Duo falls through to IxsavioCore2. Devices built by Id get
        /// an advertisement with an empty name and false as the last constructor argument. Devices
        /// found by scanning pass true instead.
        /// </summary>
        private IIxsavioDevice CreateIxsavioDevice(string deviceId, IxsavioDeviceType deviceType, LineFrequency lineFrequency)
        {
            if (deviceType == IxsavioDeviceType.Core)
            {
                return new IxsavioCore(this.ActiveAdapter, GetNewPacketDispatcher(), this, new BleDeviceAdvertisement(deviceId, string.Empty, false, false, true), false);
            }
            else if (deviceType == IxsavioDeviceType.Duo)
            {
                // Only Duo devices get a Filter, and it is tied to the given line frequency.
                return new IxsavioDuo(new Filter(this.nativeFilterFactory, lineFrequency), this.ActiveAdapter, GetNewPacketDispatcher(), this, new BleDeviceAdvertisement(deviceId, string.Empty, false, false, true), false);
            }
            else
            {
                return new IxsavioCore2(this.ActiveAdapter, GetNewPacketDispatcher(), this, new BleDeviceAdvertisement(deviceId, string.Empty, false, false, true), false);
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes the object resources.
        /// </summary>
        /// <param name="disposing">true, if the Garbage Collector is explicitly called the Dispose() method; otherwise false, when the Garbage Collector calls the Finalize() method from the destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (this.isDisposed)
            {
                return;
            }

            // The adapter is closed only on an explicit Dispose, not on a finalizer path.
            if (disposing)
            {
                this.CloseBleAdapter();
            }

            this.isDisposed = true;
        }
        internal IBleAdapter ActiveAdapter { get; set; }
        internal void SetupBleAdapter()
        {
            lock (this.bleAdapterFactory)
            {
                this.ActiveAdapter = SetupBleAdapter(this.bleAdapterFactory);
            }
        }
        /// <summary>
        /// The adapter is unsubscribed before it is disposed, so events it raises while shutting
        /// down no longer reach this manager.
        /// </summary>
        internal void CloseBleAdapter()
        {
            if (this.ActiveAdapter != null)
            {
                Log.Debug($"[{nameof(IxsavioDeviceManager)}]{nameof(CloseBleAdapter)} -> ({this.ActiveAdapter.AdapterType}) Closing Ble Adapter...");
                try
                {
                    this.ActiveAdapter.Added -= this.NewDeviceAdvertisementDetectedHandler;
                    this.ActiveAdapter.EnumerationCompleted -= this.BluetoothEnumerationCompletedHandler;
                    this.ActiveAdapter.Removed -= this.DeviceRemovedHandler;
                    this.ActiveAdapter.Stopped -= this.EnumerationStoppedHandler;
                    this.ActiveAdapter.Updated -= this.DeviceUpdatedHandler;
                    this.ActiveAdapter.ConnectionStateChanged -= this.AdapterConnectionStateChangedHandler;
                    this.ActiveAdapter.Dispose();
                }
                catch (Exception ex)
                {
                    // A failure while closing is logged and not rethrown, so Dispose can still
                    // complete.
                    Log.Warning(ex, "[Closing Ble Adapter Failed!] -> ");
                }
                finally
                {
                    // ActiveAdapter is cleared even when unsubscribing or disposal throws. The
                    // next scan or device creation then builds a fresh adapter.
                    this.ActiveAdapter = null;
                }
            }
        }
        /// <summary>
        /// The handlers subscribed here must match the ones removed in CloseBleAdapter. Any handler
        /// added here needs a matching removal there.
        /// </summary>
        private IBleAdapter SetupBleAdapter(IBleAdapterFactory factory)
        {
            var bleAdapter = factory.CreateBleAdapter();
            Log.Debug($"[{nameof(IxsavioDeviceManager)}.{nameof(SetupBleAdapter)}] -> Created Instance of => ({typeof(IBleAdapter)})");
            bleAdapter.Added += NewDeviceAdvertisementDetectedHandler;
            bleAdapter.EnumerationCompleted += BluetoothEnumerationCompletedHandler;
            bleAdapter.Removed += DeviceRemovedHandler;
            bleAdapter.Stopped += EnumerationStoppedHandler;
            bleAdapter.Updated += DeviceUpdatedHandler;
            bleAdapter.ConnectionStateChanged += AdapterConnectionStateChangedHandler;
            return bleAdapter;
        }

        private void BluetoothEnumerationCompletedHandler(object sender, object e)
        {
            Log.Debug($"{nameof(IxsavioDeviceManager)}.{nameof(BluetoothEnumerationCompletedHandler)} -> BLE adapter enumeration is completed.");
        }

        private void EnumerationStoppedHandler(object sender, EventArgs e)
        {
            Log.Debug($"{nameof(IxsavioDeviceManager)}.{nameof(EnumerationStoppedHandler)} -> BLE adapter enumeration is completed.");
        }

        private BaseIxsavioDevice InitializeIxsavioDevice(BleDeviceAdvertisement deviceAdvertisement)
        {
            // The prefix check ignores case, as IsServiceDevice does. A name containing "duo" in
            // any case becomes IxsavioDuo; otherwise a name containing "core" becomes IxsavioCore,
            // and every other name with this prefix becomes IxsavioCore2. Only the Duo branch
            // builds a Filter, using the line frequency current at that moment.
            if (deviceAdvertisement.Name.StartsWith(IxsavioDevicePrefix, StringComparison.OrdinalIgnoreCase) && deviceAdvertisement.Name.IndexOf(IxsavioDeviceDuo, StringComparison.OrdinalIgnoreCase) < 0)
            {
                if (deviceAdvertisement.Name.ToLower().Contains("core"))
                {
                    return new IxsavioCore(this.ActiveAdapter, GetNewPacketDispatcher(), this, deviceAdvertisement, true);
                }
                else
                {
                    return new IxsavioCore2(this.ActiveAdapter, GetNewPacketDispatcher(), this, deviceAdvertisement, true);
                }
            }
            else if (deviceAdvertisement.Name.IndexOf(IxsavioDeviceDuo, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return new IxsavioDuo(new Filter(this.nativeFilterFactory, LineFrequency), this.ActiveAdapter, GetNewPacketDispatcher(), this, deviceAdvertisement, true);
            }
            else
            {
                // Thrown for a name with neither the prefix nor "duo". The handlers run inside
                // ExecuteOperation, which decides what happens to this exception.
                throw new DeviceCannotBeDeterminedException(deviceAdvertisement.Name);
            }
        }
        /// <summary>
        /// Under the lock on the device list, updates the listed device with the advertisement's
        /// Id, or builds and lists a new one; returns that device.
        /// </summary>
        private BaseIxsavioDevice UpdateOrAddDevice(BleDeviceAdvertisement deviceAdvertisement)
        {
            lock (this.devices)
            {
                // GetDevice takes the same lock again, which a Monitor allows for the thread that
                // already holds it.
                var existingDevice = this.GetDevice(deviceAdvertisement.Id);

                if (existingDevice != null)
                {
                    existingDevice.UpdateAdvertisement(deviceAdvertisement);
                }
                else
                {
                    existingDevice = InitializeIxsavioDevice(deviceAdvertisement);
                    this.devices.Add(existingDevice);
                }

                return existingDevice;
            }
        }

        private void DeviceUpdatedHandler(object sender, BleDeviceAddedEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation("IxsavioDeviceManager", delegate
            {
                if (this.IsServiceDevice(e.DeviceAdvertisement))
                {
                    Log.Information("[IxsavioDeviceManager.DeviceUpdatedHandler] -> {0}. [{1}]", "Notifying for device update!", e.DeviceAdvertisement);
                    // An update for an Id not yet in the list creates and stores the device. It is
                    // then reported through IxsavioDeviceUpdated, not IxsavioDeviceAdded.
                    var existingDevice = UpdateOrAddDevice(e.DeviceAdvertisement);
                    // Raised after the lock is released, so handlers can read Devices without
                    // holding it.
                    OnIxsavioDeviceUpdated(new DevicesChangedEventArgs(existingDevice));
                }
            }, true, "Update Dievice Operation Failed!");
        }

        private void NewDeviceAdvertisementDetectedHandler(object sender, BleDeviceAddedEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation("IxsavioDeviceManager", delegate
            {
                if (this.IsServiceDevice(e.DeviceAdvertisement))
                {
                    Log.Information("[IxsavioDeviceManager.NewDeviceAdvertisementDetectedHandler] -> {0}. [{1}]", "Notifying for NEW device Advertisement! ", e.DeviceAdvertisement);

                    // An advertisement for an Id already in the list, as a scan started again
                    // reports it, updates that device; any other builds a new device.
                    var existingDevice = UpdateOrAddDevice(e.DeviceAdvertisement);
                    // Raised after the lock is released, so handlers can read Devices without
                    // holding it.
                    OnIxsavioDeviceAdded(new DevicesChangedEventArgs(existingDevice));
                }
            }, true, "Device Added Operation Failed!");
        }

        private void DeviceRemovedHandler(object sender, BleDeviceAddedEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation("IxsavioDeviceManager", delegate
            {
                BaseIxsavioDevice removedDevice;
                lock (this.devices)
                {
                    // Matching is by Id only. An advertisement for an Id that is not in the list
                    // changes nothing and raises no event.
                    removedDevice = this.devices.FirstOrDefault(s => s.Id == e.DeviceAdvertisement.Id);
                    if (removedDevice != null)
                    {
                        Log.Information($"[{nameof(IxsavioDeviceManager)}.{nameof(DeviceRemovedHandler)}] -> Notifying for device removed! [{e.DeviceAdvertisement}]");
                        this.devices.Remove(removedDevice);
                    }
                }
                // The event is raised outside the lock, using the device captured inside it.
                if (removedDevice != null)
                {
                    OnIxsavioDeviceRemoved(new DevicesChangedEventArgs(removedDevice));
                }

            }, true, "Remove Device Operation Failed!");
        }
        private BaseIxsavioDevice GetDevice(string deviceId)
        {
            lock (this.devices)
            {
                return this.devices.Find(d => d.Id == deviceId);
            }
        }
        private bool IsServiceDevice(BleDeviceAdvertisement deviceAdvertisement)
        {
            // A null, empty or whitespace name is never a service device. The prefix test ignores
            // case, so "ixsavio" passes here too.
            return !string.IsNullOrWhiteSpace(deviceAdvertisement.Name) && deviceAdvertisement.Name.StartsWith(IxsavioDevicePrefix, StringComparison.OrdinalIgnoreCase);
        }

        private void AdapterConnectionStateChangedHandler(object sender, ConnectionStateChangedEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation("IxsavioDeviceManager", delegate
            {
                // Forwards only the connected flag of the adapter event, with this manager as the
                // sender.
                this.AdapterConnectionStatusChanged?.Invoke(this, new AdapterConnectionStateChangedEventArgs(e.IsConnected));

            }, true, "Adapter Connection Operation Failed!");
        }

        /// <summary>
        /// Fires the <see cref="IxsavioDeviceUpdated"/> event.
        /// </summary>
        /// <param name="devicesChangedEventArgs">The <see cref="DevicesChangedEventArgs"/> class.</param>
        protected void OnIxsavioDeviceUpdated(DevicesChangedEventArgs devicesChangedEventArgs)
        {
            this.IxsavioDeviceUpdated?.Invoke(this, devicesChangedEventArgs);
        }

        /// <summary>
        /// Fires the <see cref="IxsavioDeviceAdded"/> event.
        /// </summary>
        /// <param name="devicesChangedEventArgs">The <see cref="DevicesChangedEventArgs"/> class.</param>
        protected void OnIxsavioDeviceAdded(DevicesChangedEventArgs devicesChangedEventArgs)
        {
            this.IxsavioDeviceAdded?.Invoke(this, devicesChangedEventArgs);
        }

        /// <summary>
        /// Fires the <see cref="IxsavioDeviceRemoved"/> event.
        /// </summary>
        /// <param name="devicesChangedEventArgs">The <see cref="DevicesChangedEventArgs"/> class.</param>
        protected void OnIxsavioDeviceRemoved(DevicesChangedEventArgs devicesChangedEventArgs)
        {
            this.IxsavioDeviceRemoved?.Invoke(this, devicesChangedEventArgs);
        }
        /// <summary>
        /// Each device gets its own dispatcher instance. The arguments are identical for every
        /// device type.
        /// </summary>
        private IPacketDispatcher GetNewPacketDispatcher()
        {
            return new QueuedPacketDispatcher(
                0.01666666753590107,
                2, 3, 5, 14);
        }

        private void StartBleScanOperationAction()
        {
            lock (this.adapterLock)
            {
                if (this.ActiveAdapter == null)
                {
                    this.ActiveAdapter = SetupBleAdapter(this.bleAdapterFactory);
                }
                // Start is called only when the adapter is not already started. State is set to
                // Scanning in both cases.
                if (this.ActiveAdapter.Status != BleAdapterStatus.Started)
                {
                    Log.Debug("[Starting Bluetooth Scan] -> Before starting - Ble Adapter Status = " + this.ActiveAdapter.Status);
                    this.ActiveAdapter.Start();
                }
                else
                {
                    Log.Warning("BLE SCAN IS ALREADY STARTED.");
                }

                this.State = IxsavioDeviceManagerState.Scanning;
            }
        }
        private void StopBleScanOperationAction()
        {
            lock (this.adapterLock)
            {
                if (this.ActiveAdapter != null)
                {
                    // Stop is skipped while the adapter is stopping or already stopped. State
                    // becomes Stopped even when no adapter exists.
                    if (this.ActiveAdapter.Status != BleAdapterStatus.Stopped && this.ActiveAdapter.Status != BleAdapterStatus.Stopping)
                    {
                        Log.Warning("[IxsavioDeviceManager.StopBleScan] -> Stopping Bluetooth Scan - Ble Adapter Status = " + this.ActiveAdapter.Status);
                        this.ActiveAdapter.Stop();
                    }
                    else
                    {
                        Log.Warning("BLE SCAN IS ALREADY STOPPED.");
                    }
                }
                this.State = IxsavioDeviceManagerState.Stopped;
            }
        }
    }
}
