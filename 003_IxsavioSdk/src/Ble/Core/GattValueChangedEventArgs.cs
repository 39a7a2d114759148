using System;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// One notified or indicated value of a characteristic.
    /// </summary>
    public class GattValueChangedEventArgs : EventArgs
    {
        private readonly byte[] _characteristicValue;

        public GattValueChangedEventArgs(DateTimeOffset timestamp, byte[] characteristicValue)
        {
            _characteristicValue = characteristicValue;
        }

        public byte[] CharacteristicValue => _characteristicValue;
    }
}
