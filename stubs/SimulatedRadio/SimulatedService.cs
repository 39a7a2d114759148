// Stand-in: the GATT services and characteristics of a simulated Bluetooth LE peripheral.
namespace SimulatedBluetooth;

/// <summary>
/// Characteristic properties, with the bit values of the characteristic declaration.
/// </summary>
[Flags]
public enum CharacteristicProperties : byte
{
    Read = 0x02,
    WriteWithoutResponse = 0x04,
    Write = 0x08,
    Notify = 0x10,
    Indicate = 0x20,
}

/// <summary>
/// A primary GATT service of a peripheral.
/// </summary>
public class SimulatedService
{
    private readonly List<SimulatedCharacteristic> m_characteristics = new List<SimulatedCharacteristic>();

    internal SimulatedService(SimulatedPeripheral peripheral, Guid uuid)
    {
        Peripheral = peripheral;
        Uuid = uuid;
    }

    public Guid Uuid { get; }

    public SimulatedPeripheral Peripheral { get; }

    public IReadOnlyList<SimulatedCharacteristic> Characteristics
    {
        get
        {
            lock (m_characteristics)
            {
                return m_characteristics.ToArray();
            }
        }
    }

    public SimulatedCharacteristic AddCharacteristic(Guid uuid, CharacteristicProperties properties, byte[] value = null)
    {
        SimulatedCharacteristic characteristic = new SimulatedCharacteristic(this, uuid, properties, value);
        lock (m_characteristics)
        {
            m_characteristics.Add(characteristic);
        }
        return characteristic;
    }
}

/// <summary>
/// A characteristic. The peripheral's side sets Value, hooks WriteHandler and calls Notify; a
/// central's side calls Read, Write and Subscribe and listens to Notified.
/// </summary>
public class SimulatedCharacteristic
{
    private byte[] m_value;

    internal SimulatedCharacteristic(SimulatedService service, Guid uuid, CharacteristicProperties properties, byte[] value)
    {
        Service = service;
        Uuid = uuid;
        Properties = properties;
        m_value = value ?? Array.Empty<byte>();
    }

    public Guid Uuid { get; }

    public SimulatedService Service { get; }

    public CharacteristicProperties Properties { get; }

    /// <summary>
    /// The user description descriptor's text.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// The current value; reads and writes copy it.
    /// </summary>
    public byte[] Value
    {
        get { return (byte[])m_value.Clone(); }
        set { m_value = (byte[])(value ?? Array.Empty<byte>()).Clone(); }
    }

    /// <summary>
    /// Takes a central's write in place of storing it as Value; returns false to reject it.
    /// </summary>
    public Func<byte[], bool> WriteHandler { get; set; }

    /// <summary>
    /// Whether a central has enabled notifications or indications (the client configuration
    /// descriptor).
    /// </summary>
    public bool IsSubscribed { get; private set; }

    /// <summary>
    /// Raised for each value pushed to the subscribed central.
    /// </summary>
    public event Action<SimulatedCharacteristic, byte[]> Notified;

    /// <summary>
    /// A central's read: the value, or null when the characteristic cannot be read.
    /// </summary>
    public byte[] Read()
    {
        return (Properties & CharacteristicProperties.Read) != 0 ? Value : null;
    }

    /// <summary>
    /// A central's write, with or without response. False when the characteristic does not
    /// allow that kind of write or the handler rejects it.
    /// </summary>
    public bool Write(byte[] value, bool withoutResponse = false)
    {
        CharacteristicProperties needed = withoutResponse ? CharacteristicProperties.WriteWithoutResponse : CharacteristicProperties.Write;
        if ((Properties & needed) == 0)
        {
            return false;
        }
        Func<byte[], bool> handler = WriteHandler;
        if (handler != null)
        {
            return handler((byte[])value.Clone());
        }
        Value = value;
        return true;
    }

    /// <summary>
    /// A central's write of the client configuration descriptor. False when the characteristic
    /// neither notifies nor indicates.
    /// </summary>
    public bool Subscribe(bool enable)
    {
        if ((Properties & (CharacteristicProperties.Notify | CharacteristicProperties.Indicate)) == 0)
        {
            return false;
        }
        IsSubscribed = enable;
        return true;
    }

    /// <summary>
    /// The peripheral's side: sets Value and pushes it to the central when one is connected and
    /// subscribed. Subscribers run on the caller's thread.
    /// </summary>
    public void Notify(byte[] value)
    {
        Value = value;
        if (IsSubscribed && Service.Peripheral.IsConnected)
        {
            Notified?.Invoke(this, Value);
        }
    }
}
