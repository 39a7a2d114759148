using System;

namespace Ixsavio.Sdk.Ble.Core.Exceptions
{
    /// <summary>
    /// Raised when reading, writing or configuring a characteristic fails; carries the UUID of the
    /// characteristic or of the service it was looked up in.
    /// </summary>
    [Serializable]
    public class GattCharacteristicException : Exception
    {
        public GattCharacteristicException(string message, Guid uuid) : this(message, uuid, null)
        {
        }

        public GattCharacteristicException(string message, Guid uuid, Exception innerException) : base(message, innerException)
        {
            Uuid = uuid;
        }

        public Guid Uuid { get; }
    }
}
