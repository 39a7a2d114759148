/*
 * Wraps a Windows GATT characteristic behind the SDK's IGattCharacteristic interface. Read, write
 * and notification-enable calls each run inside OperationExceptionHandler, and any non-success
 * GATT status is logged and turned into a GattCharacteristicException by ThrowGattException.
 * Enabling writes the client characteristic configuration descriptor and, only on success,
 * attaches gattValueHandler to the native ValueChanged event. That handler copies each incoming
 * buffer into a byte array and re-raises it through the SDK-level ValueChanged event, whose
 * subscribers live in _valueChanged.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;
using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Ble.Core.Exceptions;
using Ixsavio.Sdk.Extensions;
using Serilog;
using GattValueChangedEventArgs = Ixsavio.Sdk.Ble.Core.GattValueChangedEventArgs;
using NativeGattValueChangedEventArgs = Windows.Devices.Bluetooth.GenericAttributeProfile.GattValueChangedEventArgs;

namespace Ixsavio.Sdk.Ble.Windows
{
    internal partial class NativeGattCharacteristic : IGattCharacteristic
    {
        private GattCharacteristic _gattCharacteristic;
        private readonly GattCharacteristicUuidType _characteristicType;
        /// <summary>
        /// Backing delegate for the explicit ValueChanged accessors; gattValueHandler invokes it
        /// when the native characteristic reports a new value.
        /// </summary>
        private EventHandler<GattValueChangedEventArgs> _valueChanged;
        private bool _disposed;

        public NativeGattCharacteristic(GattCharacteristic gattCharacteristic)
        {
            _gattCharacteristic = gattCharacteristic;
            // The UUID is classified once here, and CharacteristicType returns this cached result
            // instead of recomputing it.
            _characteristicType = _gattCharacteristic.Uuid.GetCharacteristicType();
        }

        public Guid Uuid => _gattCharacteristic.Uuid;

        public string UserDescription => _gattCharacteristic.UserDescription;

        public GattCharacteristicUuidType CharacteristicType => _characteristicType;

        /// <summary>
        /// The cast copies the native flag bits unchanged, so each SDK flag must share its numeric
        /// value with the matching Windows flag.
        /// </summary>
        public BleGattCharacteristicProperties CharacteristicProperties => (BleGattCharacteristicProperties)_gattCharacteristic.CharacteristicProperties;

        public event EventHandler<GattValueChangedEventArgs> ValueChanged
        {
            add => _valueChanged += value;
            remove => _valueChanged -= value;
        }

        public async Task DisableNotificationAsync(bool asIndication = false)
        {
            await OperationExceptionHandler.ExecuteOperationAsync(nameof(NativeGattCharacteristic), async () =>
            {
                await DisableValueNotificationsAsync();
            }, true, nameof(DisableNotificationAsync));
        }

        public async Task EnableNotificationAsync(bool asIndication = false)
        {
            // Exceptions from the descriptor write, including a failed status raised by
            // ThrowGattException, surface through the operation handler rather than directly.
            await OperationExceptionHandler.ExecuteOperationAsync(nameof(NativeGattCharacteristic), async () =>
            {
                await EnableValueNotificationsAsync();
            }, true, nameof(EnableNotificationAsync));
        }

        public async Task<byte[]> ReadValueAsync()
        {
            // Starts as a zero-length array, so the caller gets an empty array rather than null
            // when no read result or no value buffer is available.
            byte[] readValue = new byte[0];
            GattReadResult gattReadResult = null;

            await OperationExceptionHandler.ExecuteOperationAsync(nameof(NativeGattCharacteristic), async () =>
            {
                // Uncached mode makes Windows read from the device instead of returning a
                // previously cached value.
                gattReadResult = await _gattCharacteristic.ReadValueAsync(BluetoothCacheMode.Uncached);

                if (gattReadResult.Status != GattCommunicationStatus.Success)
                {
                    // For a ProtocolError status the message is extended with the protocol error
                    // code, for example "Status ProtocolError, ProtocolError:(3)"; other statuses
                    // give only "Status" and its name.
                    ThrowGattException(String.Format($"{nameof(NativeGattCharacteristic)}.{nameof(ReadValueAsync)}" + "() " +
                        $"failed for characteristic service with uuid {_gattCharacteristic.Uuid}. " +
                        $"Status {gattReadResult.Status}" +
                        (gattReadResult.Status == GattCommunicationStatus.ProtocolError ? $", ProtocolError:({gattReadResult.ProtocolError})" : "")));
                }
            }, true, nameof(ReadValueAsync));

            // The null-conditional check also covers gattReadResult never having been assigned
            // inside the lambda.
            if (gattReadResult?.Value != null)
                CryptographicBuffer.CopyToByteArray(gattReadResult.Value, out readValue);
            else
                Log.Warning($"{nameof(NativeGattCharacteristic)}.{nameof(ReadValueAsync)}" + $"() resulted null. '{_gattCharacteristic.Uuid}' need to check.");

            return readValue;
        }

        public async Task WriteValueAsync(byte[] value, bool writeWithoutResponse)
        {
            await OperationExceptionHandler.ExecuteOperationAsync(nameof(NativeGattCharacteristic), async () =>
               {
                   // The flag picks the GATT write type: true sends WriteWithoutResponse, false
                   // sends WriteWithResponse and waits for the device's acknowledgement.
                   GattCommunicationStatus gattCommunicationStatus = await _gattCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(value), writeWithoutResponse ? GattWriteOption.WriteWithoutResponse : GattWriteOption.WriteWithResponse);

                   if (gattCommunicationStatus != GattCommunicationStatus.Success)
                   {
                       ThrowGattException(String.Format($"{nameof(NativeGattCharacteristic)}.{nameof(WriteValueAsync)}(...)" + $"() failed for characteristic service with uuid {_gattCharacteristic.Uuid}. Status {gattCommunicationStatus}"));
                   }
               }, true, nameof(WriteValueAsync));
        }

        public void Dispose()
        {
            Dispose(true);
            // Standard dispose pattern: after explicit disposal the finalizer has nothing left to
            // do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs for each value the device pushes after notifications or indications are enabled. It
        /// passes this wrapper as the sender rather than the native characteristic, and runs inside
        /// the exception handler so a failure does not escape into the Windows event dispatch.
        /// </summary>
        private void gattValueHandler(GattCharacteristic sender, NativeGattValueChangedEventArgs gattValueChangedEventArgs)
        {
            OperationExceptionHandler.ExecuteOperation(nameof(NativeGattCharacteristic), () =>
            {
                byte[] readValue;

                CryptographicBuffer.CopyToByteArray(gattValueChangedEventArgs.CharacteristicValue, out readValue);

                // With no subscribers, the value is still copied but nothing is raised.
                _valueChanged?.Invoke(this, new GattValueChangedEventArgs(gattValueChangedEventArgs.Timestamp, readValue));
            }, false, nameof(gattValueHandler));
        }

        private void ThrowGattException(string message)
        {
            Log.Error(message);
            // Logging before throwing keeps a record of the failure even if the caller handles the
            // exception; the exception carries the characteristic UUID.
            throw new GattCharacteristicException(message, _gattCharacteristic.Uuid);
        }

        private async Task EnableValueNotificationsAsync()
        {
            // Stays None when the characteristic supports neither indications nor notifications,
            // so the descriptor write then asks for no updates.
            GattClientCharacteristicConfigurationDescriptorValue setValue = GattClientCharacteristicConfigurationDescriptorValue.None;

            // Indicate is checked first, so a characteristic that supports both, for example
            // Notify | Indicate, is configured for indications.
            if ((_gattCharacteristic.CharacteristicProperties & GattCharacteristicProperties.Indicate) == GattCharacteristicProperties.Indicate)
            {
                Log.Debug($"{nameof(NativeGattCharacteristic)}.{nameof(EnableNotificationAsync)}() disabing notification characteristic with uuid {_gattCharacteristic.Uuid}");

                setValue = GattClientCharacteristicConfigurationDescriptorValue.Indicate;
            }
            else if ((_gattCharacteristic.CharacteristicProperties & GattCharacteristicProperties.Notify) == GattCharacteristicProperties.Notify)
            {
                Log.Debug($"{nameof(NativeGattCharacteristic)}.{nameof(EnableNotificationAsync)}() disabing indications for characteristic with uuid {_gattCharacteristic.Uuid}");

                setValue = GattClientCharacteristicConfigurationDescriptorValue.Notify;
            }

            GattCommunicationStatus gattCommunicationStatus = await _gattCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(setValue);

            if (gattCommunicationStatus == GattCommunicationStatus.Success)
            {
                // The handler is attached only after the descriptor write succeeds, and at most
                // once; on any other status nothing is attached and a GattCharacteristicException
                // is raised.
                _gattCharacteristic.ValueChanged -= gattValueHandler;
                _gattCharacteristic.ValueChanged += gattValueHandler;
            }
            else
            {
                ThrowGattException(String.Format($"{nameof(NativeGattCharacteristic)}.{nameof(EnableNotificationAsync)}() " +
                    $"failed for characteristic service with uuid " +
                    $"{_gattCharacteristic.Uuid}. Status {gattCommunicationStatus}"));
            }
        }
    }
}
