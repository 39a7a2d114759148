/*
 * Wraps one Windows GATT device service behind the IGattService interface and turns its
 * characteristics into NativeGattCharacteristic objects. Both lookup methods follow the same path:
 * request access, query the characteristics, and only on success wrap the native results. A denied
 * access request or a non-success status is logged and raised as GattServiceException. Any other
 * exception inside the operation is wrapped in GattCharacteristicException. The wrapped service is
 * owned by this object and is released by Dispose, so callers should stop using it after disposal.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Ble.Core.Exceptions;
using Ixsavio.Sdk.Extensions;
using Serilog;
using WindowsDevices = global::Windows.Devices;

namespace Ixsavio.Sdk.Ble.Windows
{
    internal class NativeGattService : IGattService
    {
        /// <summary>
        /// The native service this object owns. Dispose releases it and sets it to null.
        /// </summary>
        private WindowsDevices.Bluetooth.GenericAttributeProfile.GattDeviceService _gattDeviceService;
        /// <summary>
        /// The type is resolved once at construction, so ServiceType never has to query the native
        /// service again.
        /// </summary>
        private readonly GattServiceUuidType _serviceType;

        private bool _disposed;

        public NativeGattService(WindowsDevices.Bluetooth.GenericAttributeProfile.GattDeviceService gattDeviceService)
        {
            _gattDeviceService = gattDeviceService;
            _serviceType = gattDeviceService.Uuid.GetServiceType();
        }

        public Guid Uuid => _gattDeviceService.Uuid;

        public GattServiceUuidType ServiceType => _serviceType;

        /// <summary>
        /// Returns every characteristic of the service. On success with no characteristics it
        /// returns an empty list, not null.
        /// </summary>
        public async Task<IReadOnlyList<IGattCharacteristic>> GetGattCharacteristicsAsync()
        {
            // Filled inside the delegate and returned after the awaited operation completes.
            var gattCharacteristics = new List<IGattCharacteristic>();
            await OperationExceptionHandler.ExecuteOperationAsync(
                "Get gatt characteristics",
                async () =>
                {
                    try
                    {
                        var accessStatus = await _gattDeviceService.RequestAccessAsync();
                        // Any status other than Allowed stops the lookup before the device is
                        // queried.
                        if (accessStatus == WindowsDevices.Enumeration.DeviceAccessStatus.Allowed)
                        {
                            // Uncached makes Windows read the characteristics from the device
                            // instead of returning a cached copy.
                            var result = await _gattDeviceService.GetCharacteristicsAsync(WindowsDevices.Bluetooth.BluetoothCacheMode.Uncached);

                            if (result.Status == WindowsDevices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success)
                            {
                                // The check avoids building the interpolated message when Debug
                                // logging is off.
                                if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                                {
                                    Log.Debug($"Count of characteristics: {result.Characteristics.Count}, Uuid of service: {_gattDeviceService.Uuid}");
                                }
                                foreach (var gattCharacteristic in result.Characteristics)
                                {
                                    gattCharacteristics.Add(new NativeGattCharacteristic(gattCharacteristic));
                                }
                            }
                            else
                            {
                                ThrowServiceException(
                                    $"Failed to get Gatt characteristics of service '{_gattDeviceService.Uuid}'. " +
                                    $"GattCommunicationStatus: '{result.Status}', ProtocolError: '{result.ProtocolError}'.");
                            }
                        }
                        else
                        {
                            ThrowServiceException(
                                $"Failed to get Gatt characteristics of service '{_gattDeviceService.Uuid}' due to lack of permissions: '{accessStatus}'.");
                        }
                    }
                    catch (GattServiceException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new GattCharacteristicException("Failed to get characteristics",
                            _gattDeviceService.Uuid, ex);
                    }
                }, rethrow: true);

            return gattCharacteristics;
        }

        /// <summary>
        /// Looks up one characteristic by UUID. It returns null when the query succeeds but finds
        /// no match, so callers must check for null.
        /// </summary>
        public async Task<IGattCharacteristic> GetGattCharacteristicAsync(Guid uuid)
        {
            IGattCharacteristic gattCharacteristic = null;
            await OperationExceptionHandler.ExecuteOperationAsync("Get gatt characteristics",
                async () =>
                {
                    try
                    {
                        var accessStatus = await _gattDeviceService.RequestAccessAsync();
                        if (accessStatus == WindowsDevices.Enumeration.DeviceAccessStatus.Allowed)
                        {
                            // No cache mode is passed here, unlike the full listing, which forces
                            // an uncached read.
                            var result = await _gattDeviceService.GetCharacteristicsForUuidAsync(uuid);

                            if (result.Status == WindowsDevices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success)
                            {
                                if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                                {
                                    Log.Debug($"Count of characteristics: {result.Characteristics.Count}, Uuid of service: {_gattDeviceService.Uuid}, Uuid of characteristic: {uuid}");
                                }
                                // If the device reports several characteristics with this UUID,
                                // only the first is wrapped and returned.
                                if (result.Characteristics.Count > 0)
                                {
                                    gattCharacteristic = new NativeGattCharacteristic(result.Characteristics[0]);
                                }
                            }
                            else
                            {
                                ThrowServiceException(
                                    $"Failed to get Gatt characteristic '{uuid}' of service '{_gattDeviceService.Uuid}'. " +
                                    $"GattCommunicationStatus: '{result.Status}', ProtocolError: '{result.ProtocolError}'.");
                            }
                        }
                        else
                        {
                            ThrowServiceException(
                                $"Failed to get Gatt characteristic '{uuid}' of service '{_gattDeviceService.Uuid}' due to lack of permissions: '{accessStatus}'.");
                        }
                    }
                    catch (GattServiceException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new GattCharacteristicException("Failed to get characteristic",
                            _gattDeviceService.Uuid, ex);
                    }
                }, rethrow: true);

            return gattCharacteristic;
        }

        /// <summary>
        /// Releases the native service. GC.SuppressFinalize stops a finalizer from running later
        /// for an object that is already cleaned up.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return early, so disposing twice is harmless.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _gattDeviceService?.Dispose();
                _gattDeviceService = null;
            }

            _disposed = true;
        }


        /// <summary>
        /// Logs the message at Error level before throwing, so the failure is recorded even if a
        /// caller swallows the exception.
        /// </summary>
        private void ThrowServiceException(string errorMessage)
        {
            Log.Error(errorMessage);
            throw new GattServiceException(errorMessage, _gattDeviceService.Uuid);
        }
    }
}
