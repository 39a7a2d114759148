// Stand-in for the BlueGiga BLED112 driver: its events, event arguments and delegates.
namespace IxsavioDevices.BLE;

public delegate void PeripheralInfoReceivedEventHandler(object sender, PeripheralInfoReceivedEventArgs e);

public delegate void CentralAdapterConnectionStateChangEventHandler(object sender, CentralAdapterConnectionStateChangeEventArgs e);

public delegate void PeripheralConnectedEventHandler(object sender);

public delegate void PeripheralDisconnectedEventHandler(object sender, PeripheralDisconnectedEventArgs e);

/// <summary>
/// A peripheral seen by a scan, changed or lost, or a signal strength it reported.
/// </summary>
public class PeripheralInfoReceivedEventArgs : EventArgs
{
    public PeripheralInfoReceivedEventArgs(Peripheral peripheral, sbyte rssi)
    {
        Peripheral = peripheral;
        RSSI = rssi;
    }

    public Peripheral Peripheral { get; }

    /// <summary>
    /// Received signal strength in dBm.
    /// </summary>
    public sbyte RSSI { get; }
}

/// <summary>
/// The dongle went away or came back.
/// </summary>
public class CentralAdapterConnectionStateChangeEventArgs : EventArgs
{
}

public class PeripheralDisconnectedEventArgs : EventArgs
{
}

public class CharacteristicValueEventArgs : EventArgs
{
    public CharacteristicValueEventArgs(byte[] value)
    {
        data = value;
    }

    public readonly byte[] data;
}
