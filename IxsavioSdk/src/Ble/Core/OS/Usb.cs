/*
 * Checks whether a USB device with a given vendor and product ID is attached, rescanning the bus
 * on every query.
 */
using NativeUsbLib;

namespace Ixsavio.Sdk.Ble.Core.OS
{
    internal class Usb : IUsb
    {
        private readonly UsbBus usb;

        public Usb()
        {
            usb = new UsbBus();
        }

        public bool IsDevicePresent(ushort vid, ushort pid)
        {
            usb.Refresh();
            return usb.GetDeviceByVidPid(vid, pid).Count > 0;
        }        
    }
}
