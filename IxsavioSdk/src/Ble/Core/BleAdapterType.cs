namespace Ixsavio.Sdk.Ble.Core
{
    public enum BleAdapterType
    {
        /// <summary>
        /// The computer's own Bluetooth radio, through Windows.
        /// </summary>
        Native,

        /// <summary>
        /// The BlueGiga BLED112 USB dongle.
        /// </summary>
        BLED112
    }
}
