using System;

namespace Ixsavio.Sdk.Ble.Core.Exceptions
{
    /// <summary>
    /// Raised when a GATT service cannot be used.
    /// </summary>
    [Serializable]
    public class GattServiceException : Exception
    {
        public GattServiceException(string message, Guid uuid) : base(message)
        {
        }
    }
}
