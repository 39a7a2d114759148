/*
 * Event data that delivers one block of decoded device data, stored by reference as received.
 */
using System;
using Ixsavio.Sdk.Core.Protocol;

namespace Ixsavio.Sdk.Core
{
    public class IxsavioDeviceDataReceivedEventArgs : EventArgs
    {
        private readonly IDeviceData _deviceData;

        public IxsavioDeviceDataReceivedEventArgs(IDeviceData deviceData)
        {
            _deviceData = deviceData;
        }

        public IDeviceData Data => _deviceData;
    }
}
