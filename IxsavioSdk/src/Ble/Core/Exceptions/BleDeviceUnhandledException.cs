using System;

namespace Ixsavio.Sdk.Ble.Core.Exceptions
{
    /// <summary>
    /// Raised for an unexpected failure on a device; the cause is the inner exception.
    /// </summary>
    [Serializable]
    public class BleDeviceUnhandledException : BleDeviceException
    {
        public BleDeviceUnhandledException(string deviceId, string message, Exception innerException) : base(deviceId, message, innerException)
        {
        }
    }
}
