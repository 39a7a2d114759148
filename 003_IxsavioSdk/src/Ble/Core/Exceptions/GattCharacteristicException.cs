using System;

namespace Ixsavio.Sdk.Ble.Core.Exceptions
{
    /// <summary>
    /// Raised when reading, writing or configuring a characteristic fails.
    /// </summary>
    [Serializable]
    public class GattCharacteristicException : Exception
    {
        public GattCharacteristicException(string message, Guid uuid) : this(message, uuid, null)
        {
        }

        public GattCharacteristicException(string message, Guid uuid, Exception innerException) : base(message, innerException)
        {
        }
    }
}
