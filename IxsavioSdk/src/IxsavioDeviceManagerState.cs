/*
 * Lists the device manager's two states: stopped, or scanning for devices.
 */
namespace Ixsavio.Sdk
{
    public enum IxsavioDeviceManagerState
    {
        Stopped,
        Scanning
    }
}
