/*
 * Wraps a BGAPI Service so callers can list its characteristics or look one up by Guid, each
 * handed out as a BlueGigaGattCharacteristic wrapper. Both lookups block the calling thread and
 * return an already completed Task. They retry every 100 ms while the service throws
 * NullReferenceException or BGAPIException, which is taken as discovery still in progress, up to
 * BlueGigaBleDevice.DiscoveryAttempts tries in all. The service type is worked out once, from the
 * Guid, in the constructor.
 */
using Ixsavio.Sdk.Extensions;
using IxsavioDevices.BLE;
using IxsavioDevices.BLE.BGAPI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixsavio.Sdk.Ble.Core;


namespace Ixsavio.Sdk.Ble.BlueGiga
{
    /// <summary>
    /// Wraps a BGAPI Service. Disposing it only sets a flag.
    /// </summary>
    internal class BlueGigaGattService : IGattService
    {
        private const string OperationSource = nameof(BlueGigaGattService);

        private readonly Service service;
        private readonly Guid uuid;
        private readonly GattServiceUuidType serviceType;
        private bool isDisposed;

        public BlueGigaGattService(string uuid, Service service)
        {
            this.service = service;
            this.uuid = UuidHelpers.ConvertToGuid(uuid);
            // Reads the Uuid property, which returns the field set on the line above, so these two
            // lines must stay in this order.
            serviceType = Uuid.GetServiceType();
        }

        public System.Guid Uuid => uuid;

        public GattServiceUuidType ServiceType => serviceType;

        /// <summary>
        /// Gets the characteristics asynchronous.
        /// </summary>
        /// <returns>IReadOnlyList&lt;IGattCharacteristic&gt;.</returns>
        public Task<IReadOnlyList<IGattCharacteristic>> GetGattCharacteristicsAsync()
        {
            // The retry loop fills this list and it is returned as is. If ExecuteOperation
            // swallows the final failure, the list may be empty or hold only the entries added
            // before that failure.
            var gattCharacteristics = new List<IGattCharacteristic>();

            OperationExceptionHandler.ExecuteOperation(OperationSource,
                () =>
                {
                    var attempts = 0;
                    while (true)
                    {
                        try
                        {
                            // Each try starts from an empty list; wrappers from a failed try are
                            // disposed, which detaches them from their characteristics.
                            gattCharacteristics.ForEach(c => c.Dispose());
                            gattCharacteristics.Clear();
                            foreach (var pair in this.service.Characteristics)
                            {
                                gattCharacteristics.Add(new BlueGigaGattCharacteristic(pair.Key, pair.Value));
                            }
                        }
                        catch (NullReferenceException) when (++attempts < BlueGigaBleDevice.DiscoveryAttempts)
                        {
                            Log.Warning("Could not get gattservice due to nullreference. This is caused by the Peripheral  not being discoveredyet.Rediscovering.");
                            Thread.Sleep(100);
                            continue;
                        }
                        catch (BGAPIException ex) when (++attempts < BlueGigaBleDevice.DiscoveryAttempts)
                        {
                            Log.Warning($" Could not get gattservice due to BGAPIException {ex.ErrorCode}. Rediscovering.");
                            Thread.Sleep(100);
                            continue;
                        }
                        // Reached only by a try that threw nothing, so one clean pass ends the
                        // loop.
                        break;
                    }

                }, true, "OSGetCharacteristics failed");

            // The cast hands out this same List, not a copy.
            return Task.FromResult((IReadOnlyList<IGattCharacteristic>)gattCharacteristics);
        }

        /// <summary>
        /// Gets the characteristic asynchronous.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <returns>IGattCharacteristic.</returns>
        public Task<IGattCharacteristic> GetGattCharacteristicAsync(Guid uuid)
        {
            IGattCharacteristic gattCharacteristic = null;

            OperationExceptionHandler.ExecuteOperation(OperationSource,
                () =>
                {
                    var attempts = 0;
                    while (true)
                    {
                        try
                        {
                            // The lookup key is the upper-case hyphenated form, while the wrapper
                            // below is given the default lower-case ToString form.
                            var characteristic = this.service.FindCharacteristicByUUID(uuid.ToString("D").ToUpper());
                            // A missing characteristic is not retried. The loop ends and null is
                            // returned.
                            if (characteristic != null)
                            {
                                gattCharacteristic = new BlueGigaGattCharacteristic(uuid.ToString(), characteristic);
                            }

                        }
                        catch (NullReferenceException) when (++attempts < BlueGigaBleDevice.DiscoveryAttempts)
                        {
                            Log.Warning("Could not get gattservice due to nullreference. This is caused by the Peripheral  not being discoveredyet.Rediscovering.");
                            Thread.Sleep(100);
                            continue;
                        }
                        catch (BGAPIException ex) when (++attempts < BlueGigaBleDevice.DiscoveryAttempts)
                        {
                            Log.Warning($" Could not get gattservice due to BGAPIException {ex.ErrorCode}. Rediscovering.");
                            Thread.Sleep(100);
                            continue;
                        }
                        break;
                    }

                }, true, "OSGetCharacteristic failed");

            return Task.FromResult(gattCharacteristic);

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Characteristic wrappers handed out earlier are not disposed here. Each holder must
        /// dispose its own to detach it from its characteristic's events.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed) return;
            isDisposed = true;
        }
    }
}
