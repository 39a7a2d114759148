using System;
using System.Threading.Tasks;
using Serilog;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Ixsavio.Sdk.Ble.Windows
{
    internal partial class NativeGattCharacteristic
    {
        /// <summary>
        /// Detaches the value handler; the characteristic belongs to its service, which disposes
        /// it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _gattCharacteristic.ValueChanged -= gattValueHandler;
                _valueChanged = null;
                _gattCharacteristic = null;
            }

            _disposed = true;
        }

        /// <summary>
        /// Writes None to the client configuration descriptor, then detaches the handler, the
        /// reverse of EnableValueNotificationsAsync. A failed write raises a
        /// GattCharacteristicException and leaves the handler attached.
        /// </summary>
        private async Task DisableValueNotificationsAsync()
        {
            Log.Debug($"{nameof(NativeGattCharacteristic)}.{nameof(DisableNotificationAsync)}() disabling notifications for characteristic with uuid {_gattCharacteristic.Uuid}");

            GattCommunicationStatus gattCommunicationStatus = await _gattCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);

            if (gattCommunicationStatus == GattCommunicationStatus.Success)
            {
                _gattCharacteristic.ValueChanged -= gattValueHandler;
            }
            else
            {
                ThrowGattException(String.Format($"{nameof(NativeGattCharacteristic)}.{nameof(DisableNotificationAsync)}() " +
                    $"failed for characteristic service with uuid " +
                    $"{_gattCharacteristic.Uuid}. Status {gattCommunicationStatus}"));
            }
        }
    }
}
