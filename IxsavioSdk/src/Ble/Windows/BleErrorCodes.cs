/*
 * Error code constants; unchecked lets the high-bit hex literal fit in an int.
 */
namespace Ixsavio.Sdk.Ble.Windows
{
    internal static class BleErrorCodes
    {
        internal static readonly int EDeviceNotAvailable = unchecked((int)0x800710DF);
    }
}
