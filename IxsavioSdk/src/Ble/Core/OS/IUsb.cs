namespace Ixsavio.Sdk.Ble.Core.OS
{
    internal interface IUsb
    {
        /// <summary>
        /// Whether a USB device with this vendor and product id is plugged in.
        /// </summary>
        bool IsDevicePresent(ushort vid, ushort pid);
    }
}
