using System;

namespace Ixsavio.Sdk.Ble.Core.Exceptions
{
    /// <summary>
    /// Raised when an operation on a Bluetooth LE device fails; carries the device's id.
    /// </summary>
    [Serializable]
    public class BleDeviceException : Exception
    {
        public BleDeviceException(string deviceId, string message) : this(deviceId, message, null)
        {
        }

        public BleDeviceException(string deviceId, string message, Exception innerException) : base(message, innerException)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; }
    }
}
