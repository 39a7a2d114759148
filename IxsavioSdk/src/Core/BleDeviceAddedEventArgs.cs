/*
 * Event data for a newly seen BLE device that carries its advertisement. The reference is stored
 * as given, without a copy.
 */
using System;
using Ixsavio.Sdk.Ble.Core;

namespace Ixsavio.Sdk.Core
{
    public class BleDeviceAddedEventArgs : EventArgs
    {
        private readonly BleDeviceAdvertisement _deviceAdvertisement;

        public BleDeviceAddedEventArgs(BleDeviceAdvertisement deviceAdvertisement)
        {
            _deviceAdvertisement = deviceAdvertisement;
        }

        public BleDeviceAdvertisement DeviceAdvertisement => _deviceAdvertisement;
    }
}
