using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Ble.Core.Exceptions;
using Serilog;
using Serilog.Events;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using BluetoothCacheMode = Windows.Devices.Bluetooth.BluetoothCacheMode;

namespace Ixsavio.Sdk.Ble.Windows
{
    /// <summary>
    /// Represents Native BLE Device.
    /// </summary>
    internal partial class NativeBleDevice : IBleDevice
    {
        /// <summary>
        /// Occurs when device signal level has changed.
        /// </summary>
        public event EventHandler<SignalLevelChangedEventArgs> SignalLevelChanged;

        /// <summary>
        /// Occurs when state of device <see cref="IBleDevice.IsConnected"/> has changed.
        /// </summary>
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStateChanged;

        /// <summary>
        /// Kept for the object's lifetime; every property and call reads the live WinRT device, so
        /// values are never snapshots.
        /// </summary>
        private readonly BluetoothLEDevice _bluetoothLeDevice;
        private bool _isDisposed;

        /// <summary>
        /// Subscribes at construction, so ConnectionStateChanged is raised for every status change
        /// from this point on.
        /// </summary>
        public NativeBleDevice(BluetoothLEDevice bluetoothLeDevice)
        {
            _bluetoothLeDevice = bluetoothLeDevice;
            _bluetoothLeDevice.ConnectionStatusChanged += OnConnectionStatusChanged;
        }

        /// <summary>
        /// Gets the hardware device unique ID.
        /// </summary>
        public string Id => _bluetoothLeDevice.DeviceId;

        /// <summary>
        /// Gets a value indicating whether the device is connected or 
        /// not.
        /// </summary>
        public bool IsConnected => _bluetoothLeDevice.ConnectionStatus == BluetoothConnectionStatus.Connected;

        /// <summary>
        /// Gets a value indicating whether the signal level is availble or not.
        /// </summary>
        public bool SignalLevelSupported => false;

        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        public string Name => _bluetoothLeDevice.Name;

        /// <summary>
        /// Connects to the device asynchronously.
        /// </summary>
        public async Task ConnectAsync(bool requestAccess)
        {
            // Connecting is done by requesting the Generic Access service; the returned service is
            // discarded.
            await GetGattServiceAsync(BluetoothGattServiceUuids.GenericAccessServiceUuid);
        }

        /// <summary>
        /// Gets the primary GATT services of device asynchronously.
        /// </summary>
        /// <returns>Primary GATT services of device.</returns>
        public async Task<IReadOnlyList<IGattService>> GetGattServicesAsync()
        {
            return await OperationExceptionHandler.ExecuteOperationAsync(nameof(GetGattServicesAsync), async () =>
            {
                var list = new List<IGattService>();

                try
                {
                    // Uncached makes Windows query the device instead of answering from its cache,
                    // so the list reflects the device now.
                    var result = await _bluetoothLeDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                    if (result.Status == GattCommunicationStatus.Success)
                    {
                        if (Log.IsEnabled(LogEventLevel.Debug))
                            Log.Debug($"Found {result.Services.Count} GATT service(s) on {_bluetoothLeDevice.DeviceId}.");

                        // Zero services on a successful call gives an empty list, not null.
                        foreach (var d in result.Services)
                            list.Add(new NativeGattService(d));
                    }
                    else
                    {
                        ThrowBleDeviceException($"Failed to get GATT services on {_bluetoothLeDevice.DeviceId}. Error:{result.Status}, protocol:{result.ProtocolError}.");
                    }
                }
                catch (BleDeviceException)
                {
                    // A BleDeviceException raised for a failed status passes through unchanged, so
                    // the generic catch below does not wrap it a second time.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure is wrapped with the device ID and kept as the inner
                    // exception.
                    throw new BleDeviceException(_bluetoothLeDevice.DeviceId, "Failed to get GATT services", ex);
                }

                return list;
            }, rethrow: true, operationName: "Failed to gather GATT services...");
        }

        /// <summary>
        /// Gets primary GATT service by the specified UUID.
        /// </summary>
        /// <param name="uuid">UUID of GATT service.</param>
        /// <returns>GATT service.</returns>
        public async Task<IGattService> GetGattServiceAsync(Guid uuid)
        {
            return await OperationExceptionHandler.ExecuteOperationAsync(nameof(GetGattServiceAsync), async () =>
            {
                IGattService result = null;
                try
                {
                    // Uncached, like GetGattServicesAsync, so the request reaches the device and
                    // ConnectAsync, which relies on it, opens the connection.
                    var data = await _bluetoothLeDevice.GetGattServicesForUuidAsync(uuid, BluetoothCacheMode.Uncached);
                    if (data.Status == GattCommunicationStatus.Success)
                    {
                        if (Log.IsEnabled(LogEventLevel.Debug))
                            Log.Debug($"Found {data.Services.Count} GATT service for {uuid} on {_bluetoothLeDevice.DeviceId}.");

                        // Returns null when no service matches; if several share the UUID, only
                        // the first is wrapped.
                        if (data.Services.Count > 0)
                            result = new NativeGattService(data.Services[0]);
                    }
                    else
                    {
                        ThrowBleDeviceException($"Failed to get GATT service on {_bluetoothLeDevice.DeviceId}. Error:{data.Status}, protocol:{data.ProtocolError}.");
                    }
                }
                catch (BleDeviceException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new BleDeviceException(_bluetoothLeDevice.DeviceId, "Failed to get GATT service", ex);
                }

                return result;
            }, rethrow: true, operationName: "Failed to gather GATT service...");
        }
        
        /// <summary>
        /// Pairs BLE device.
        /// </summary>
        public async Task PairAsync()
        {
            await OperationExceptionHandler.ExecuteOperationAsync(nameof(PairAsync), PairAsyncInternal, rethrow: true, operationName: "Failed to pair...");
        }
                
        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Handle_Pairing(DeviceInformationCustomPairing sender, DevicePairingRequestedEventArgs eventArgs)
        {
            eventArgs.Accept();
        }

        /// <summary>
        /// Logs at Error before throwing, since callers rethrow this exception type as is.
        /// </summary>
        private void ThrowBleDeviceException(string errorMessage)
        {
            Log.Error(errorMessage);
            throw new BleDeviceException(_bluetoothLeDevice.DeviceId, errorMessage);
        }

        private void OnConnectionStatusChanged(BluetoothLEDevice sender, object state)
        {
            OperationExceptionHandler.ExecuteOperation(nameof(OnConnectionStatusChanged), () =>
            {
                // The status is read from sender at event time, so subscribers get the state
                // current when the event fires.
                OnConnectionStateChanged(sender.ConnectionStatus == BluetoothConnectionStatus.Connected);
            }, rethrow: true, operationName: "Failed to invoke 'OnConnectionStatusChanged'...");
        }

        protected void OnConnectionStateChanged(bool isConnected)
        {
            ConnectionStateChanged?.Invoke(this, new ConnectionStatusEventArgs(isConnected));
        }

        private async Task PairAsyncInternal()
        {
            var deviceInformation = _bluetoothLeDevice.DeviceInformation;
            DeviceInformationCustomPairing customPairing = deviceInformation.Pairing.Custom;
            // A confirmation the device asks for is accepted by Handle_Pairing; no protection
            // level is requested.
            customPairing.PairingRequested += Handle_Pairing;
            DevicePairingResult pairingResult = await customPairing.PairAsync(DevicePairingKinds.ConfirmOnly, DevicePairingProtectionLevel.None);
            customPairing.PairingRequested -= Handle_Pairing;

            // Paired and AlreadyPaired count as success; every other status ends in a
            // BleDeviceException.
            if (pairingResult.Status == DevicePairingResultStatus.Paired || pairingResult.Status == DevicePairingResultStatus.AlreadyPaired)
            {
                Log.Information($"Successfully paired BLE device '{pairingResult.Status}'...");
                return;
            }

            ThrowBleDeviceException($"Failed to pair BLE device '{deviceInformation.Name}' with status '{pairingResult.Status}'...");
        }
    }
}
