namespace Ixsavio.Sdk.Ble.Core.OS
{
    internal interface IBluetoothRadioInfo
    {
        /// <summary>
        /// The radio's link-manager protocol version; 6 is Bluetooth 4.0, the first with Low Energy.
        /// </summary>
        int LmpVersion { get; }
    }
}
