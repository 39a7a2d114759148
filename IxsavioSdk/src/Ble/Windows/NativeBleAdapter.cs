using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Ble.Core.Exceptions;
using Ixsavio.Sdk.Ble.Core.OS;
using Ixsavio.Sdk.Core;
using Ixsavio.Sdk.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using DeviceInformation = Windows.Devices.Enumeration.DeviceInformation;

namespace Ixsavio.Sdk.Ble.Windows
{
    /// <summary>
    /// This class encapsulates Bluetooth functionality needed by the SDK.
    /// </summary>
    public partial class NativeBleAdapter : IBleAdapter, IDisposable
    {
        /// <summary>
        /// Current enumerated devices
        /// </summary>
        private readonly List<NativeBleDeviceInformation> _devices;
        private readonly IBluetoothRadio _radio;
        private readonly CancellationTokenSource _tokenSource;
        private ManualResetEvent _enumerationCompleted;
        private readonly CancellationToken _token;
        private readonly Task _task;
        private DeviceWatcher _watcher;
        private bool _isConnected;
        private bool _isDisposed;

        internal NativeBleAdapter() : this(BluetoothRadio.Instance)
        {
        }

        internal NativeBleAdapter(IBluetoothRadio radio)
        {
            _enumerationCompleted = new ManualResetEvent(false);
            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;
            _radio = radio;

            _devices = new List<NativeBleDeviceInformation>();
            // The watcher is created and wired here but only starts enumerating when Start is
            // called.
            _watcher = CreateBeaconWatcher();
            // Adapter monitoring begins at construction, independent of Start. It runs until
            // StopMonitoring cancels it.
            _task = Task.Run(MonitorBluetoothAdapterAsync);
            // Starts as true so that the first poll raises ConnectionStateChanged(false) when no
            // usable radio is present. If a usable radio is present at startup, no event is
            // raised.
            _isConnected = true;
        }

        /// <summary>
        /// Gets the Bluetooth adapter's status.
        /// </summary>
        public BleAdapterStatus Status => _watcher?.Status.ConvertTo<BleAdapterStatus>() ?? BleAdapterStatus.Created;
      
        /// <summary>
        /// Gets whether the bluetooth adapter is connected.
        /// </summary>
        public bool IsConnected => _isConnected;

        #region Methods
      
        /// <summary>
        /// Starts enumerating Bluetooth LE devices.
        /// </summary>
        public void Start()
        {
            OperationExceptionHandler.ExecuteOperation(
                logComponent: ApiConstants.Components.Bluetooth,
                operation: () => _watcher.Start(), 
                rethrow: true,
                operationName: nameof(Start));
        }

        /// <summary>
        /// Stops enumerating Bluetooth LE devices.
        /// </summary>
        public void Stop()
        {
            OperationExceptionHandler.ExecuteOperation(
                logComponent: ApiConstants.Components.Bluetooth,
                operation: () =>
                {
                    // Only a started watcher is stopped, so Stop can be called before Start and
                    // repeatedly, also while the watcher is still stopping.
                    if (_watcher.Status == DeviceWatcherStatus.Started || _watcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                    {
                        // Reset before Stop so that only a Stopped event raised after this call
                        // can release the wait below. Watcher_Stopped sets this event.
                        _enumerationCompleted.Reset();
                        _watcher.Stop();
                        // Waits at most 1000 ms. On timeout the method logs a warning and returns
                        // as if the watcher had stopped, so Stop never blocks longer than about
                        // one second.
                        if (_enumerationCompleted.WaitOne(1000)==false)
                        {
                            Log.Warning("Stop() did not receive an enumeration-completed signal in reasonable time.  Assuming it stopped.");
                        }
                    }
                },
                rethrow: true,
                operationName: nameof(Stop));
        }

        /// <summary>
        /// Creates a BLE device from the current device informations.
        /// </summary>
        /// <param name="deviceId">An given device Id.</param>
        /// <param name="checkEnumerated">A boolean to specify whether to check whether the device was found in the enumeration already or not</param>
        /// <exception cref="Ixsavio.Sdk.Ble.Core.Exceptions.BleDeviceUnhandledException">Exception thrown when an unexpected error occurs and we can't provide further information</exception>
        /// <exception cref="Ixsavio.Sdk.Ble.Core.Exceptions.BleDeviceNotFoundException">Exception thrown when the device cannot be found</exception>
        /// <returns>IBleDevice instance that matches the input deviceID.</returns>
        public async Task<IBleDevice> CreateBleDeviceAsync(string deviceId, bool checkEnumerated = true)
        {
            return await OperationExceptionHandler.ExecuteOperationAsync<IBleDevice>(
                    logComponent: ApiConstants.Components.Bluetooth,
                    operation: async () =>
                    {
                        try
                        {
                            // The enumeration list is consulted only when checkEnumerated is true.
                            // With false, any parsable address is tried directly. The list is read
                            // under the lock the watcher callbacks take to change it.
                            bool isEnumerated;
                            lock (_devices)
                            {
                                isEnumerated = _devices.Any(e => e.Id == deviceId);
                            }

                            if (!isEnumerated && checkEnumerated)
                            {
                                throw new BleDeviceNotFoundException(deviceId);
                            }

                            // The id is the address prefix followed by hex digits. For example,
                            // hex "0A1B" parses to 2587. Text that is not hex throws here and is
                            // reported as BleDeviceUnhandledException by the last catch.
                            ulong parsedDeviceId = Convert.ToUInt64(deviceId.Replace(ApiConstants.AddressPrefix, string.Empty), 16);
                            var device = await BluetoothLEDevice.FromBluetoothAddressAsync(parsedDeviceId);
                            // A null result means no device answered at that address, so it is
                            // reported as not found rather than unhandled.
                            if (device == null)
                            {
                                throw new BleDeviceNotFoundException($"Could not create device {nameof(BluetoothLEDevice)} for {parsedDeviceId}");
                            }

                            return new NativeBleDevice(device);
                        }
                        catch (BleDeviceNotFoundException)
                        {
                            // Rethrown unchanged so the catch-all below does not wrap a not-found
                            // error as unhandled.
                            throw;
                        }
                        catch (Exception ex) when (ex.HResult == BleErrorCodes.EDeviceNotAvailable)
                        {
                            throw new BleDeviceNotFoundException(deviceId, "The device is not available.", ex);
                        }
                        catch (Exception ex)
                        {
                            throw new BleDeviceUnhandledException(deviceId, "An unexpected error occurred while creating the device.", ex);
                        }
                    },
                    rethrow: true,
                    operationName: nameof(CreateBleDeviceAsync));
        }

        /// <summary>
        /// Gets the adapter type.
        /// </summary>
        public BleAdapterType AdapterType => BleAdapterType.Native;

        #endregion Methods

        #region Private Methods

        private async Task MonitorBluetoothAdapterAsync()
        {
            await OperationExceptionHandler.ExecuteOperation(
                logComponent: ApiConstants.Components.Bluetooth,
                operation: async () =>
                {
                    while (true)
                    {
                        IReadOnlyList<IBluetoothRadioInfo> radios = _radio.GetRadios();
                        // A radio counts as usable for LE only when its LMP version is 6 or
                        // higher, the link-manager version of Bluetooth 4.0, where Low Energy
                        // begins. Older radios are treated like having none.
                        bool isLe = radios.Any(r => r.LmpVersion >= 6);

                        Log.Verbose(string.Format("{0}: {1}: Previous Connected: {2:G}  Radio Count: {3:G}   LE Supported: {4:G}",
                            ApiConstants.Components.Bluetooth, nameof(MonitorBluetoothAdapterAsync), _isConnected, radios.Count, isLe));

                        // Events are raised only on a transition between usable and unusable,
                        // never on every 250 ms poll.
                        if (_isConnected)
                        {
                            // Check for loss of BT connection.  If none, turn off ourselves and notify caller.
                            if ((radios.Count == 0) || (!isLe))
                            {
                                _isConnected = false;
                                OnConnectionStateChanged(new ConnectionStateChangedEventArgs(_isConnected));
                            }
                        }
                        else
                        {
                            if (radios.Count > 0 && isLe)
                            {
                                // We went from unusable to useful BT adapter status.  Notify...
                                _isConnected = true;
                                OnConnectionStateChanged(new ConnectionStateChangedEventArgs(_isConnected));
                            }
                        }

                        // Cancellation is checked after the state check, so one last poll runs
                        // before the loop exits. The delay below also ends early with
                        // OperationCanceledException when the token is cancelled.
                        if (_token.IsCancellationRequested)
                            _token.ThrowIfCancellationRequested();

                        // Polls the radios every 250 ms until StopMonitoring cancels the token.
                        await Task.Delay(TimeSpan.FromMilliseconds(250), _token).ConfigureAwait(false);
                    }
                },
                rethrow: true,
                operationName: nameof(MonitorBluetoothAdapterAsync));
        }

        private void Watcher_Stopped(DeviceWatcher sender, object args)
        {
            OperationExceptionHandler.ExecuteOperation(
                logComponent: ApiConstants.Components.Bluetooth,
                operation: () =>
                {
                    // Releases a waiting Stop call before notifying subscribers.
                    _enumerationCompleted.Set();
                    Stopped?.Invoke(this, null);
                },
                rethrow: true,
                operationName: nameof(Watcher_Stopped));
        }

        private void Watcher_EnumerationCompleted(DeviceWatcher sender, object args)
        {
            OperationExceptionHandler.ExecuteOperation(
                logComponent: ApiConstants.Components.Bluetooth,
                operation: () => EnumerationCompleted?.Invoke(this, null),
                rethrow: true,
                operationName: nameof(Watcher_EnumerationCompleted));
        }

        private void Watcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            OperationExceptionHandler.ExecuteOperation(
                logComponent: ApiConstants.Components.Bluetooth,
                operation: () =>
                {
                    // Watcher callbacks arrive on other threads, so every change to _devices
                    // happens under this lock.
                    lock (_devices)
                    {
                        Log.Debug($"{nameof(Watcher_Removed)} {deviceInfoUpdate.Id} {deviceInfoUpdate.Kind} {PropertyString(deviceInfoUpdate.Properties, "\t")}");

                        // Devices are matched by the watcher's DeviceInformation id.
                        var deviceInfo = _devices.FirstOrDefault(dev => dev.DeviceInformation.Id == deviceInfoUpdate.Id);
                        if (deviceInfo != null)
                        {
                            // The entry is removed before subscribers are notified, so handlers
                            // already see the updated list.
                            _devices.Remove(deviceInfo);
                            // The event carries the last known advertisement of the removed
                            // device.
                            Removed?.Invoke(this, new BleDeviceAddedEventArgs(deviceInfo.DeviceAdvertisement));
                        }
                        else
                        {
                            // An unknown id is only logged. The list and the subscribers stay
                            // unchanged.
                            Log.Error($"Attempted to remove a BleDeviceInformation ({deviceInfoUpdate.Id}), but did not find it in our list.");
                        }
                    }
                },
                rethrow: true,
                operationName: nameof(Watcher_Removed));
        }

        private void Watcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            OperationExceptionHandler.ExecuteOperation(
                logComponent: ApiConstants.Components.Bluetooth,
                operation: () =>
                {
                    lock (_devices)
                    {
                        Log.Debug($"{nameof(Watcher_Updated)} {deviceInfoUpdate.Id} {deviceInfoUpdate.Kind} {PropertyString(deviceInfoUpdate.Properties, "\t")}");
                        var deviceInfo = _devices.FirstOrDefault(dev => dev.DeviceInformation.Id == deviceInfoUpdate.Id);
                        if (deviceInfo != null)
                        {
                            // The stored entry is updated in place, so the advertisement sent to
                            // Updated reflects the new properties.
                            deviceInfo.Update(deviceInfoUpdate);
                            Updated?.Invoke(this, new BleDeviceAddedEventArgs(deviceInfo.DeviceAdvertisement));
                        }
                        else
                        {
                            // Updates for ids that were never added are dropped with an error log.
                            Log.Error($"Attempted to update a BleDeviceInformation ({deviceInfoUpdate.Id}), but did not find it in our list.");
                        }
                    }
                },
                rethrow: true,
                operationName: nameof(Watcher_Updated));
        }

        private void Watcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            OperationExceptionHandler.ExecuteOperation(
                logComponent: ApiConstants.Components.Bluetooth,
                operation: () =>
                {
                    lock (_devices)
                    {
                        Log.Verbose($"{nameof(Watcher_Added)}  {deviceInfo.Id}  {deviceInfo.IsDefault}  {deviceInfo.Kind}  {PropertyString(deviceInfo.Properties, "\t")}");
                        NativeBleDeviceInformation nativeDeviceInfo = new NativeBleDeviceInformation(deviceInfo);
                        // No duplicate check is made. Each Added callback appends one entry.
                        _devices.Add(nativeDeviceInfo);
                        Added?.Invoke(this, new BleDeviceAddedEventArgs(nativeDeviceInfo.DeviceAdvertisement));
                    }
                },
                rethrow: true,
                operationName: nameof(Watcher_Added));
        }

        private DeviceWatcher CreateBeaconWatcher()
        {
            // These properties are requested so each device reports its name and whether it is
            // connectable.
            List<string> requestedProperties = new List<string> { "System.Devices.Aep.Bluetooth.Le.Characteristic.Declaration.Properties", "System.ItemNameDisplay", "System.Devices.Aep.Bluetooth.Le.IsConnectable" };
            // An empty filter with AssociationEndpoint returns all association endpoints. The
            // requested properties limit what each one carries.
            var watcher = DeviceInformation.CreateWatcher(string.Empty, requestedProperties, DeviceInformationKind.AssociationEndpoint);
            watcher.Added += Watcher_Added;
            watcher.Updated += Watcher_Updated;
            watcher.Removed += Watcher_Removed;
            watcher.EnumerationCompleted += Watcher_EnumerationCompleted;
            // All five handlers are attached before the watcher is returned, so no callback is
            // missed once Start runs.
            watcher.Stopped += Watcher_Stopped;

            return watcher;
        }

        private static string PropertyString(IReadOnlyDictionary<string, object> theseProps, string linePrefix)
        {
            StringBuilder sb = new StringBuilder();

            // Each property goes on its own line, each line beginning with the given prefix. An
            // empty dictionary yields an empty string.
            foreach (var prop in theseProps)
                sb.AppendLine($"{linePrefix}{prop.Key}:  {prop.Value}");

            return sb.ToString();
        }

        protected void OnConnectionStateChanged(ConnectionStateChangedEventArgs eventArgs)
        {
            // The handlers run on a thread-pool thread, so the monitoring loop does not wait for
            // subscribers.
            var handler = ConnectionStateChanged;
            if (handler != null)
            {
                Task.Run(() => handler(this, eventArgs));
            }
        }

        /// <summary>
        /// Event raised when the connection state changes.
        /// </summary>
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>
        /// Event raised when a device is removed from the device watcher list.
        /// </summary>
        public event EventHandler<BleDeviceAddedEventArgs> Removed;

        /// <summary>
        /// Event raised when any device is updated
        /// </summary>
        public event EventHandler<BleDeviceAddedEventArgs> Updated;

        /// <summary>
        /// Event raised when a device is added to the device watcher list.
        /// </summary>
        public event EventHandler<BleDeviceAddedEventArgs> Added;

        /// <summary>
        /// Event raised when the device watcher enumerates all past beacons
        /// </summary>
        public event EventHandler<EventArgs> EnumerationCompleted;

        /// <summary>
        /// Event raised when the device watcher stops, either because you called the device watcher stop function or because the enumeration is finished.
        /// </summary>
        public event EventHandler<EventArgs> Stopped;

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // Follows the standard dispose pattern. The finalizer is suppressed because cleanup
            // has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the background adapter monitoring and releases its cancellation source.
        /// </summary>
        private void StopMonitoring()
        {
            // Stop background thread
            _tokenSource.Cancel();

            try
            {
                // Waits for the monitoring task to end; its cancellation surfaces here as one of
                // the two caught exceptions. Both are ignored during teardown.
                _task.Wait();
            }
            catch (AggregateException)
            {
                // Do nothing - we are disposing
            }
            catch(OperationCanceledException)
            {
                // Do nothing - we are disposing
            }
            finally
            {
                // The token source is disposed only after the monitoring task has ended, whether or
                // not the wait threw.
                _tokenSource.Dispose();
            }
        }
        #endregion Private Methods
    }
}
