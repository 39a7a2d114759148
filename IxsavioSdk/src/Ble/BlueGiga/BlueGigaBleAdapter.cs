/*
 * Wraps a Central from the BLE library as an IBleAdapter. The constructor builds the Central and
 * wires its discovery and connection callbacks, and Start and Stop switch scanning on and off
 * along with the Status field. The callbacks turn peripheral found, updated and lost notifications
 * into the Added, Updated and Removed events. Discovered peripherals are cached in a list, and
 * every access to it locks on the list itself. Discovery callbacks act only while Status is
 * Started, so devices found before Start or after Stop are neither cached nor reported. Connection
 * loss and restore update IsConnected and raise ConnectionStateChanged on a thread-pool thread.
 */
using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Ble.Core.Exceptions;
using Ixsavio.Sdk.Core;
using Ixsavio.Sdk.Extensions;
using IxsavioDevices.BLE;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixsavio.Sdk.Ble.BlueGiga
{
    /// <summary>
    /// Status starts at Created and changes only through Start and Stop, so a later Start can move
    /// it from Stopped back to Started.
    /// </summary>
    public class BlueGigaBleAdapter : IBleAdapter, IDisposable
    {
        /// <summary>
        /// Cache of peripherals reported by the Central, searched by Address; CreateBleDeviceAsync,
        /// the discovery callbacks and Dispose all read or change it under a lock on this list.
        /// </summary>
        private readonly List<Peripheral> _peripherals;
        /// <summary>
        /// Set in the constructor and nulled only by Dispose; Start and Stop use it with no null
        /// check, so they need the adapter to be undisposed.
        /// </summary>
        private Central _bleApi;

        private BleAdapterStatus _status;

        private bool _isConnected;

        /// <summary>
        /// Backing delegates for the explicit event accessors below; raising code invokes them with
        /// ?., so an event with no subscribers is skipped.
        /// </summary>
        private EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChangedHandler;
        private EventHandler<BleDeviceAddedEventArgs> UpdatedHandler;
        private EventHandler<BleDeviceAddedEventArgs> RemovedHandler;
        private EventHandler<BleDeviceAddedEventArgs> AddedHandler;
        private EventHandler<EventArgs> EnumerationCompletedHandler;
        private EventHandler<EventArgs> StoppedHandler;

        private bool _isDisposed;

        /// <summary>
        /// BuildBleApi subscribes handlers that read _peripherals and Status, so both are set
        /// before it runs.
        /// </summary>
        public BlueGigaBleAdapter()
        {
            _peripherals = new List<Peripheral>();

            ChangeStatus(BleAdapterStatus.Created);

            _bleApi = BuildBleApi();
        }

        public BleAdapterStatus Status
        {
            get { return _status; }
        }

        private void ChangeStatus(BleAdapterStatus status)
        {
            _status = status;
        }

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        private void ChangeConnectionStatus(bool isConnected)
        {
            _isConnected = isConnected;
        }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged
        {
            add { ConnectionStateChangedHandler += value; }
            remove { ConnectionStateChangedHandler -= value; }
        }

        public event EventHandler<BleDeviceAddedEventArgs> Updated
        {
            add { UpdatedHandler += value; }
            remove { UpdatedHandler -= value; }
        }

        public event EventHandler<BleDeviceAddedEventArgs> Removed
        {
            add { RemovedHandler += value; }
            remove { RemovedHandler -= value; }
        }

        public event EventHandler<BleDeviceAddedEventArgs> Added
        {
            add { AddedHandler += value; }
            remove { AddedHandler -= value; }
        }

        public event EventHandler<EventArgs> EnumerationCompleted
        {
            add { EnumerationCompletedHandler += value; }
            remove { EnumerationCompletedHandler -= value; }
        }

        public event EventHandler<EventArgs> Stopped
        {
            add { StoppedHandler += value; }
            remove { StoppedHandler -= value; }
        }

        /// <summary>
        /// With checkEnumerated true, the device must already be cached by a found callback,
        /// otherwise BleDeviceNotFoundException is thrown. With false, the cache is bypassed and a
        /// new Peripheral is built from the address alone, so even an address never seen still
        /// yields a device. Any other failure is wrapped in BleDeviceUnhandledException naming the
        /// operation.
        /// </summary>
        public async Task<IBleDevice> CreateBleDeviceAsync(string deviceId, bool checkEnumerated = true)
        {
            Func<Task<IBleDevice>> createDevice = async () =>
            {
                try
                {
                    Peripheral bluegigaPeripheral = null;

                    lock (_peripherals)
                    {
                        // Matching is exact string equality, so deviceId must be written exactly
                        // as the Central reports the address.
                        bluegigaPeripheral = _peripherals.FirstOrDefault((x) => x.Address == deviceId);
                    }

                    if (bluegigaPeripheral is null && checkEnumerated)
                    {
                        throw new BleDeviceNotFoundException(deviceId);
                    }

                    BlueGigaBleDevice bleDevice;

                    if (checkEnumerated)
                    {
                        bleDevice = new BlueGigaBleDevice(bluegigaPeripheral);
                    }
                    else
                    {
                        bleDevice = new BlueGigaBleDevice(
                            new Peripheral(
                                _bleApi, 
                                new AdvertisedInfo()
                                {
                                    address = deviceId,
                                }
                        ));
                    }

                    return bleDevice;
                }
                catch (BleDeviceNotFoundException)
                {
                    // Rethrown unchanged so callers can tell a missing device apart from the
                    // wrapped failures below.
                    throw;
                }
                catch (Exception e)
                {
                    throw new BleDeviceUnhandledException(deviceId, "CreateBleDevice", e);
                }
            };

            return await createDevice();
        }

        public BleAdapterType AdapterType { get { return BleAdapterType.BLED112; } }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _isDisposed check makes repeated calls do nothing; with disposing false, only the
        /// flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing && _bleApi != null)
            {
                // Scanning is stopped only if Stop has not already done it; Status itself is left
                // unchanged here.
                if (Status != BleAdapterStatus.Stopped && Status != BleAdapterStatus.Stopping)
                {
                    _bleApi?.StopScan();
                }

                // Each removal builds a new delegate over the same method, and delegate equality
                // matches it to the one added earlier.
                _bleApi.PeripheralFound -= new PeripheralInfoReceivedEventHandler(OnManagerPeripheralFoundHandler);
                _bleApi.PeripheralLost -= new PeripheralInfoReceivedEventHandler(OnManagerPeripheralLostHandler);
                _bleApi.ConnectionLost -= new CentralAdapterConnectionStateChangEventHandler(OnManagerConnectionLostHandler);
                _bleApi.ConnectionRestored -= new CentralAdapterConnectionStateChangEventHandler(OnManagerConnectionRestoredHandler);

                // The loop runs under the lock that the event handlers take on the list.
                lock (_peripherals)
                {
                    foreach (var peripheral in _peripherals)
                    {
                        peripheral.Disconnect();
                    }

                    _peripherals.Clear();
                }

                // The Central is closed and disposed only after every cached peripheral is
                // disconnected and the cache is cleared.
                _bleApi.Close();
                _bleApi.Dispose();
                _bleApi = null;
            }

            _isDisposed = true;
        }

        /// <summary>
        /// A second call while Started skips StartScan. Status becomes Started only after StartScan
        /// and SetBondableMode both return, so a throw from either keeps the previous status.
        /// </summary>
        public void Start()
        {
            OperationExceptionHandler.ExecuteOperation(nameof(BlueGigaBleAdapter), () =>
            {
                if (this.Status.IsNotInState(BleAdapterStatus.Started))
                {
                    _bleApi.StartScan();
                    _bleApi.SetBondableMode();

                    this.ChangeStatus(BleAdapterStatus.Started);
                }
            }, true, nameof(Start));
        }

        /// <summary>
        /// Status goes to Stopping before StopScan, and the discovery callbacks act only in
        /// Started, so they ignore notifications that arrive while scanning stops. Stopped
        /// subscribers receive null event args.
        /// </summary>
        public void Stop()
        {
            OperationExceptionHandler.ExecuteOperation(nameof(BlueGigaBleAdapter), () =>
            {
                if (this.Status.IsNotInState(BleAdapterStatus.Stopped) && this.Status.IsNotInState(BleAdapterStatus.Stopping))
                {
                    ChangeStatus(BleAdapterStatus.Stopping);
                    _bleApi.StopScan();
                    ChangeStatus(BleAdapterStatus.Stopped);

                    StoppedHandler?.Invoke(this, null);
                }
            }, true, nameof(Stop));
        }

        /// <summary>
        /// The found and lost handlers are attached with += here, while the lost and restored
        /// connection handlers are passed to the Central constructor.
        /// </summary>
        private Central BuildBleApi()
        {
            var api = new Central(
                new CentralAdapterConnectionStateChangEventHandler(OnManagerConnectionLostHandler),
                new CentralAdapterConnectionStateChangEventHandler(OnManagerConnectionRestoredHandler)
            );

            api.PeripheralFound += new PeripheralInfoReceivedEventHandler(OnManagerPeripheralFoundHandler);
            api.PeripheralLost += new PeripheralInfoReceivedEventHandler(OnManagerPeripheralLostHandler);

            return api;        
        }

        /// <summary>
        /// Each found peripheral is subscribed for Updated and appended under the lock, so its
        /// later changes reach OnManagerPeripheralChangedHandler. Added is raised after the lock is
        /// released, so subscribers never run while holding it.
        /// </summary>
        private void OnManagerPeripheralFoundHandler(object sender, PeripheralInfoReceivedEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation(nameof(BlueGigaBleAdapter), () =>
            {
                if (this.Status.IsInState(BleAdapterStatus.Started))
                {
                    Log.Debug("Found device with mac address: {@Address} and name {@Name}", e.Peripheral.Address, e.Peripheral.Name);
                    
                    lock (_peripherals)
                    {
                        e.Peripheral.Updated += new PeripheralInfoReceivedEventHandler(OnManagerPeripheralChangedHandler);
                        _peripherals.Add(e.Peripheral);
                    }

                    AddedHandler?.Invoke(this, BuildBleDeviceEventArgs(e.Peripheral));
                }
            }, true, nameof(OnManagerPeripheralFoundHandler));
        }

        /// <summary>
        /// Raises Updated for each change notification from a subscribed peripheral, but only while
        /// Started; the Verbose check skips the logging call when that level is off.
        /// </summary>
        private void OnManagerPeripheralChangedHandler(object sender, PeripheralInfoReceivedEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation(nameof(BlueGigaBleAdapter), () =>
            {
                if (this.Status.IsInState(BleAdapterStatus.Started))
                {
                    if (Log.IsEnabled(LogEventLevel.Verbose))
                    {
                        Log.Verbose("Device changed. MAC address: {@Address} and name {@Name}",
                            e.Peripheral.Address,
                            e.Peripheral.Name);
                    }

                    UpdatedHandler?.Invoke(this, BuildBleDeviceEventArgs(e.Peripheral));
                }
            }, false, nameof(OnManagerPeripheralChangedHandler));
        }

        /// <summary>
        /// The cache entry is looked up by address, so the lookup does not depend on e.Peripheral
        /// being the cached instance. Its Updated subscription is removed along with it, and
        /// Removed is built from e.Peripheral. A lost device missing from the cache only logs a
        /// warning and raises nothing.
        /// </summary>
        private void OnManagerPeripheralLostHandler(object sender, PeripheralInfoReceivedEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation(nameof(BlueGigaBleAdapter), () =>
            {
                if (this.Status.IsInState(BleAdapterStatus.Started))
                {
                    if (Log.IsEnabled(LogEventLevel.Debug))
                    {
                        Log.Debug("Device lost. MAC address: {@Address} and name {@Name}",
                            e.Peripheral.Address,
                            e.Peripheral.Name);
                    }

                    Peripheral existingPeripheral;

                    lock (_peripherals)
                    {
                        existingPeripheral = _peripherals.FirstOrDefault(x => x.Address == e.Peripheral.Address);
                    }

                    if (existingPeripheral != null)
                    {
                        lock (_peripherals)
                        {
                            existingPeripheral.Updated -= new PeripheralInfoReceivedEventHandler(OnManagerPeripheralChangedHandler);
                            _peripherals.Remove(existingPeripheral);
                        }
                        
                        RemovedHandler?.Invoke(this, BuildBleDeviceEventArgs(e.Peripheral));
                    }
                    else
                    {
                        Log.Warning("Can't find device with mac address: {@Address} into cache", e.Peripheral.Address);
                    }
                }
            }, true, nameof(OnManagerPeripheralLostHandler));
        }

        /// <summary>
        /// Handled whatever the Status, unlike the discovery callbacks; OnConnectionRestored does
        /// the work.
        /// </summary>
        private void OnManagerConnectionRestoredHandler(object sender, CentralAdapterConnectionStateChangeEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation(nameof(BlueGigaBleAdapter), () =>
            {
                OnConnectionRestored();
            }, true, nameof(OnManagerConnectionRestoredHandler));
        }

        /// <summary>
        /// IsConnected is cleared before the event is queued, so subscribers read false.
        /// </summary>
        private void OnManagerConnectionLostHandler(object sender, CentralAdapterConnectionStateChangeEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation(nameof(BlueGigaBleAdapter), () =>
            {
                ChangeConnectionStatus(false);
                OnConnectionStateChanged(new ConnectionStateChangedEventArgs(false));
            }, true, nameof(OnManagerConnectionLostHandler));
        }

        /// <summary>
        /// The third argument is true for any BondingHandle other than 0xFF. The fourth is always
        /// false. The fifth is true when connectableAdvertisementPacket is above zero, so a value
        /// of 0 gives false.
        /// </summary>
        private static BleDeviceAddedEventArgs BuildBleDeviceEventArgs(Peripheral peripheral)
        {
            return new BleDeviceAddedEventArgs(
                new BleDeviceAdvertisement(
                    peripheral.Address,
                    peripheral.Name,
                    peripheral.BondingHandle != 0xFF,
                    false,
                    peripheral.Info.connectableAdvertisementPacket > 0 ? true : false
            ));
        }

        protected void OnConnectionStateChanged(ConnectionStateChangedEventArgs eventArgs)
        {
            // Subscribers run on a thread-pool thread, so the adapter callback thread never waits
            // on them.
            var handler = ConnectionStateChangedHandler;
            // The delegate is copied first, so the null check and the queued call use the same
            // subscriber list even if handlers are removed in between.
            if (handler != null)
            {
                Task.Run(() => handler(this, eventArgs));
            }
        }

        /// <summary>
        /// IsConnected is set to true before the event is queued, so subscribers see the new value.
        /// </summary>
        private void OnConnectionRestored()
        {
            ChangeConnectionStatus(true);

            OnConnectionStateChanged(new ConnectionStateChangedEventArgs(true));
        }
    }
}
