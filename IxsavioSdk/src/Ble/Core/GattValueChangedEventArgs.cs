using System;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// One notified or indicated value of a characteristic and when it arrived.
    /// </summary>
    public class GattValueChangedEventArgs : EventArgs
    {
        private readonly DateTimeOffset _timestamp;
        private readonly byte[] _characteristicValue;

        public GattValueChangedEventArgs(DateTimeOffset timestamp, byte[] characteristicValue)
        {
            _timestamp = timestamp;
            _characteristicValue = characteristicValue;
        }

        public DateTimeOffset Timestamp => _timestamp;

        public byte[] CharacteristicValue => _characteristicValue;
    }
}
