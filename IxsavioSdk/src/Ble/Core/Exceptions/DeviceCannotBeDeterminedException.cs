using System;

namespace Ixsavio.Sdk.Ble.Core.Exceptions
{
    /// <summary>
    /// Raised when an advertised name matches no stethoscope model.
    /// </summary>
    [Serializable]
    public class DeviceCannotBeDeterminedException : Exception
    {
        public DeviceCannotBeDeterminedException(string deviceName) : base($"The device type of '{deviceName}' cannot be determined.")
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; }
    }
}
