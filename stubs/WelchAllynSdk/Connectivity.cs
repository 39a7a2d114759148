// Stand-in for the vital-signs monitor's COM SDK: the connectivity object and its device list.
// Device events reach subscribers only while the connection is open, as from the COM server.
using System;
using System.Collections.Generic;
using MelreFen;

namespace WelchAllynSdk
{
    /// <summary>
    /// What "new WAConnectivityATL()" gives on a machine with the SDK installed: Connect opens the
    /// link to the monitors, GetDevices gives the list whose events report them.
    /// </summary>
    public sealed class Connectivity : WAConnectivityATL
    {
        public Connectivity()
        {
            m_devices = new DeviceList();
        }

        /// <summary>
        /// The list the caller plugs devices into and pulls them out of.
        /// </summary>
        public DeviceList Devices
        {
            get { return m_devices; }
        }

        public void Connect(object varPathname)
        {
            m_devices.Connected = true;
        }

        public void Disconnect()
        {
            m_devices.Connected = false;
        }

        public bool IsConnected()
        {
            return m_devices.Connected;
        }

        public WADevices GetDevices()
        {
            return m_devices;
        }

        public WAConfigManager Configuration()
        {
            throw new NotSupportedException("The stand-in has no configuration manager.");
        }

        private readonly DeviceList m_devices;
    }

    /// <summary>
    /// Devices now attached. Plug and Unplug stand for a monitor being connected or taken away;
    /// while the SDK is connected they raise DeviceArrival and DeviceRemoval on the caller's thread.
    /// </summary>
    public sealed class DeviceList : WADevices
    {
        public event _IDevicesEvents_DeviceArrivalEventHandler DeviceArrival;
        public event _IDevicesEvents_DeviceRemovalEventHandler DeviceRemoval;

        internal bool Connected { get; set; }

        public WADeviceData Item(int Index)
        {
            lock (m_devices)
            {
                return m_devices[Index];
            }
        }

        public void Plug(Device device)
        {
            lock (m_devices)
            {
                m_devices.Add(device);
            }
            if (Connected && DeviceArrival != null)
            {
                DeviceArrival(device.DeviceID, device);
            }
        }

        public void Unplug(Device device)
        {
            lock (m_devices)
            {
                m_devices.Remove(device);
            }
            if (Connected && DeviceRemoval != null)
            {
                DeviceRemoval(device.DeviceID);
            }
        }

        private readonly List<Device> m_devices = new List<Device>();
    }
}
