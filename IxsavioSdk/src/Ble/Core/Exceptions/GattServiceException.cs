using System;

namespace Ixsavio.Sdk.Ble.Core.Exceptions
{
    /// <summary>
    /// Raised when a GATT service cannot be used; carries the service's UUID.
    /// </summary>
    [Serializable]
    public class GattServiceException : Exception
    {
        public GattServiceException(string message, Guid uuid) : base(message)
        {
            Uuid = uuid;
        }

        public Guid Uuid { get; }
    }
}
