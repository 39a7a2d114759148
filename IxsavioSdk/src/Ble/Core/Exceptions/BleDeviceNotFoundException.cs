using System;

namespace Ixsavio.Sdk.Ble.Core.Exceptions
{
    /// <summary>
    /// Raised when no device answers to the given id.
    /// </summary>
    [Serializable]
    public class BleDeviceNotFoundException : BleDeviceException
    {
        public BleDeviceNotFoundException(string deviceId) : base(deviceId, $"The device '{deviceId}' was not found.")
        {
        }

        public BleDeviceNotFoundException(string deviceId, string message, Exception innerException) : base(deviceId, message, innerException)
        {
        }
    }
}
