/*
 * Turns a Windows DeviceInformation found during enumeration into a BleDeviceAdvertisement holding
 * the id, name, pairing, connectable and connected flags. The constructor builds the advertisement
 * once; Update applies a DeviceInformationUpdate to the wrapped DeviceInformation and then passes
 * freshly read values to the advertisement's Update.
 */
using System;
using System.Linq;
using Ixsavio.Sdk.Ble.Core;
using Windows.Devices.Enumeration;

namespace Ixsavio.Sdk.Ble.Windows
{
    /// <summary>
    /// Represents a native device information class (contains device information).
    /// </summary>
    internal class NativeBleDeviceInformation
    {
        private readonly DeviceInformation _deviceInformation;
        private readonly BleDeviceAdvertisement _deviceAdvertisement;

        internal NativeBleDeviceInformation(DeviceInformation deviceInformation)
        {
            _deviceInformation = deviceInformation;
            string id = GetIdFromDeviceInformationId(deviceInformation.Id);
            string name = deviceInformation.Name;
            var isPaired = deviceInformation.Pairing.IsPaired;
            // The cast to bool? compared with true makes a null property value count as false, and
            // the same holds for IsConnected below.
            var isConnectable = (bool?)deviceInformation.Properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"] == true;
            var isConnected = (bool?)deviceInformation.Properties["System.Devices.Aep.Bluetooth.Le.IsConnected"] == true;
                        
            _deviceAdvertisement = new BleDeviceAdvertisement(id, name, isPaired, isConnected, isConnectable);
        }

        /// <summary>
        /// Gets device unique identifier.
        /// </summary>
        public string Id => DeviceAdvertisement.Id;

        /// <summary>
        /// Gets a native BLE device information data from <see cref="DeviceInformation"/>.
        /// </summary>
        public DeviceInformation DeviceInformation => _deviceInformation;

        /// <summary>
        /// Gets a device advertisement data.
        /// </summary>
        public BleDeviceAdvertisement DeviceAdvertisement => _deviceAdvertisement;

            
        internal void Update(DeviceInformationUpdate deviceInformationUpdate)
        {
            // Applied first so the name, pairing state and properties read below reflect the
            // update.
            DeviceInformation.Update(deviceInformationUpdate);

            var deviceAdvertisement = DeviceAdvertisement;
            // The id comes from the update's own Id rather than from the stored DeviceInformation.
            var id = GetIdFromDeviceInformationId(deviceInformationUpdate.Id);
            var name = DeviceInformation.Name;
            var isPaired = DeviceInformation.Pairing.IsPaired;
            var isConnectable = (bool?)DeviceInformation.Properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"] == true;
            var isConnected = (bool?)DeviceInformation.Properties["System.Devices.Aep.Bluetooth.Le.IsConnected"] == true;
            deviceAdvertisement.Update(id, name, isPaired, isConnected, isConnectable);
        }

        private string GetIdFromDeviceInformationId(string id)
        {
            // Keeps the second '-'-separated segment, uppercased: "x-ab-c" gives "AB". An id
            // without '-' has no second segment, so the indexing throws IndexOutOfRangeException.
            return id.Split('-')[1].ToUpper() ?? string.Empty;
        }
    }
}
