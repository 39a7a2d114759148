// Stand-in for the BlueGiga BLED112 driver: what an advertisement told of a peripheral.
namespace IxsavioDevices.BLE;

public class AdvertisedInfo
{
    /// <summary>
    /// The peripheral's address, "AA:BB:CC:DD:EE:FF".
    /// </summary>
    public string address;

    /// <summary>
    /// Non-zero when the advertisement was connectable.
    /// </summary>
    public byte connectableAdvertisementPacket;
}
