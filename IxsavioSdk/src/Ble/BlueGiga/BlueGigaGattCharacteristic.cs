/*
 * Wraps one BlueGiga Characteristic as an IGattCharacteristic. Write, read and subscribe calls run
 * the blocking characteristic call synchronously on the caller's thread inside
 * OperationExceptionHandler, then return an already completed task. Notifications and indications
 * both arrive at OnCharacteristicChanged, which raises ValueChanged with a timestamp. Dispose
 * unhooks those two handlers and nothing else.
 */
using Ixsavio.Sdk.Extensions;
using IxsavioDevices.BLE;
using IxsavioDevices.BLE.BGAPI;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixsavio.Sdk.Ble.Core;

namespace Ixsavio.Sdk.Ble.BlueGiga
{
    internal class BlueGigaGattCharacteristic : IGattCharacteristic
    {
        private const string OperationSource = nameof(BlueGigaGattCharacteristic);

        private readonly Characteristic characteristic;
        private readonly Guid uuid;
        private readonly GattCharacteristicUuidType characteristicType;
        private EventHandler<GattValueChangedEventArgs> valueChanged;
        private bool isDisposed;

        /// <summary>
        /// uuid must be set before characteristicType, because the Uuid property read on the next
        /// line returns that field. A short form such as 2A37 is widened to a full 128-bit Guid by
        /// UuidHelpers.
        /// </summary>
        public BlueGigaGattCharacteristic(string uuid, Characteristic characteristic)
        {
            this.characteristic = characteristic;
            this.uuid = UuidHelpers.ConvertToGuid(uuid);
            characteristicType = Uuid.GetCharacteristicType();

            characteristic.Indicated += CharacteristicOnIndicated;
            characteristic.Notified += CharacteristicOnNotified;
        }


        /// <summary>
        /// Asynchronous Write operation. Writes data to the server.
        /// </summary>
        /// <param name="dataBytes"></param>
        /// <param name="withoutResponse"></param>
        /// <returns></returns>
        public Task WriteValueAsync(byte[] dataBytes, bool withoutResponse)
        {
            // The length goes to Write as a ushort, so payloads are expected to stay within 0 to
            // 65535 bytes.
            OperationExceptionHandler.ExecuteOperation(OperationSource, () =>
                characteristic.Write(dataBytes, (ushort)dataBytes.Length, withoutResponse), true, "Failed to write to gattcharacteristic.");

            // Returned only after Write has returned, so awaiting it adds nothing beyond the
            // synchronous call.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asynchronous Read operation. Reads data from the server.
        /// </summary>
        /// <returns>Task.</returns>
        public Task<byte[]> ReadValueAsync()
        {
            byte[] value = null;
            // Only the data member of the read result is kept. If ExecuteOperation returns without
            // the read completing, value stays null and the task yields null.
            OperationExceptionHandler.ExecuteOperation(OperationSource, () => value = characteristic.Read().data, true, "Failed to read from gattcharacteristic.");
            return Task.FromResult(value);
        }

        public Task EnableNotificationAsync(bool asIndication = false)
        {
            // Both methods use the same Subscribe call; only the second argument differs, false
            // here and true in DisableNotificationAsync.
            OperationExceptionHandler.ExecuteOperation(OperationSource, () =>
                characteristic.Subscribe(asIndication, false), true, "Failed to enable notification of gattcharacteristic.");

            return Task.CompletedTask;
        }

        public Task DisableNotificationAsync(bool asIndication = false)
        {
            OperationExceptionHandler.ExecuteOperation(OperationSource, () =>
                characteristic.Subscribe(asIndication, true), true, "Failed to disable notification of gattcharacteristic.");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when characteristic changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CharacteristicValueEventArgs" /> instance containing the event data.</param>
        private void CharacteristicOnNotified(object sender, CharacteristicValueEventArgs e)
        {
            OnCharacteristicChanged("OnCharacteristicChanged failed.", e);
        }

        /// <summary>
        /// Called when characteristic is indicated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CharacteristicValueEventArgs" /> instance containing the event data.</param>
        private void CharacteristicOnIndicated(object sender, CharacteristicValueEventArgs e)
        {
            OnCharacteristicChanged("OnCharacteristicChanged failed.", e);
        }

        /// <summary>
        /// Notified and Indicated both end here, so subscribers receive the same event either way
        /// and cannot tell the two apart. The timestamp is taken when this handler runs, and
        /// handlers are invoked synchronously on the thread that raised the characteristic event.
        /// </summary>
        private void OnCharacteristicChanged(string failureMessage, CharacteristicValueEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation(OperationSource, () =>
                valueChanged?.Invoke(this,
                    new GattValueChangedEventArgs(DateTimeOffset.Now, e.data)),
                false, failureMessage);
        }

        /// <summary>
        /// Occurs when value changed.
        /// </summary>
        public event EventHandler<GattValueChangedEventArgs> ValueChanged
        {
            add
            {
                // The local shadows the field; this.valueChanged names the field. The new delegate
                // is stored only if the field still holds the value read; otherwise
                // CompareExchange returns the newer value and the loop retries.
                EventHandler<GattValueChangedEventArgs> valueChanged = this.valueChanged;
                EventHandler<GattValueChangedEventArgs> previousValueChanged;
                do
                {
                    previousValueChanged = valueChanged;
                    EventHandler<GattValueChangedEventArgs> combined = (EventHandler<GattValueChangedEventArgs>)Delegate.Combine(previousValueChanged, value);
                    valueChanged = Interlocked.CompareExchange(ref this.valueChanged, combined, previousValueChanged);
                } while (valueChanged != previousValueChanged);
            }
            remove
            {
                // Delegate.Remove of a handler not in the list returns the list unchanged, so
                // removing twice does nothing more.
                EventHandler<GattValueChangedEventArgs> valueChanged = this.valueChanged;
                EventHandler<GattValueChangedEventArgs> previousValueChanged;
                do
                {
                    previousValueChanged = valueChanged;
                    EventHandler<GattValueChangedEventArgs> combined = (EventHandler<GattValueChangedEventArgs>)Delegate.Remove(previousValueChanged, value);
                    valueChanged = Interlocked.CompareExchange(ref this.valueChanged, combined, previousValueChanged);
                } while (valueChanged != previousValueChanged);
            }
        }

        public System.Guid Uuid => uuid;

        /// <summary>
        /// The user description
        /// </summary>
        public string UserDescription => characteristic.Description;

        /// <summary>
        /// The type
        /// </summary>
        public GattCharacteristicUuidType CharacteristicType => characteristicType;

        /// <summary>
        /// The characteristic properties
        /// </summary>
        public BleGattCharacteristicProperties CharacteristicProperties => (BleGattCharacteristicProperties)characteristic.Properties;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the event subscriptions are released; the characteristic itself is not disposed,
        /// and with disposing false only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed) return;

            if (disposing)
            {
                characteristic.Indicated -= CharacteristicOnIndicated;
                characteristic.Notified -= CharacteristicOnNotified;
            }

            isDisposed = true;
        }
    }
}
