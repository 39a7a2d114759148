// Stand-in for the BlueGiga BLED112 driver: a GATT service and its characteristics, over a
// simulated peripheral's service.
using IxsavioDevices.BLE.BGAPI;
using SimulatedBluetooth;

namespace IxsavioDevices.BLE;

public class Service
{
    private readonly Dictionary<string, Characteristic> m_characteristics;

    internal Service(Peripheral peripheral, SimulatedService simulated)
    {
        m_characteristics = simulated.Characteristics.ToDictionary(c => Peripheral.Key(c.Uuid), c => new Characteristic(peripheral, c));
    }

    /// <summary>
    /// The characteristics by UUID ("00002A19-0000-1000-8000-00805F9B34FB").
    /// </summary>
    public IReadOnlyDictionary<string, Characteristic> Characteristics => m_characteristics;

    public Characteristic FindCharacteristicByUUID(string uuid)
    {
        m_characteristics.TryGetValue(Peripheral.Key(Guid.Parse(uuid)), out Characteristic characteristic);
        return characteristic;
    }
}

/// <summary>
/// A characteristic reached through the dongle. Values the peripheral pushes after Subscribe
/// arrive through Notified, or Indicated when subscribed for indications.
/// </summary>
public class Characteristic
{
    private readonly Peripheral m_peripheral;
    private readonly SimulatedCharacteristic m_simulated;
    private bool m_asIndication;
    private bool m_listening;

    internal Characteristic(Peripheral peripheral, SimulatedCharacteristic simulated)
    {
        m_peripheral = peripheral;
        m_simulated = simulated;
    }

    public event EventHandler<CharacteristicValueEventArgs> Notified;
    public event EventHandler<CharacteristicValueEventArgs> Indicated;

    public string Description => m_simulated.Description;

    /// <summary>
    /// The properties byte of the characteristic declaration.
    /// </summary>
    public byte Properties => (byte)m_simulated.Properties;

    public void Write(byte[] data, ushort length, bool withoutResponse)
    {
        m_peripheral.EnsureConnected();
        if (!m_simulated.Write(data.Take(length).ToArray(), withoutResponse))
        {
            throw new BGAPIException(BGAPIException.AttributeError, $"Write to {m_simulated.Uuid} was refused.");
        }
    }

    public AttributeValue Read()
    {
        m_peripheral.EnsureConnected();
        byte[] value = m_simulated.Read();
        if (value == null)
        {
            throw new BGAPIException(BGAPIException.AttributeError, $"Read of {m_simulated.Uuid} was refused.");
        }
        return new AttributeValue(value);
    }

    /// <summary>
    /// Writes the client configuration: notifications or indications on, or off with
    /// unsubscribe.
    /// </summary>
    public void Subscribe(bool asIndication, bool unsubscribe)
    {
        if (unsubscribe && !m_peripheral.IsConnected)
        {
            // The subscription ended with the link; there is nothing left to write.
            m_simulated.Notified -= OnNotified;
            m_listening = false;
            return;
        }
        m_peripheral.EnsureConnected();
        if (!m_simulated.Subscribe(!unsubscribe))
        {
            throw new BGAPIException(BGAPIException.AttributeError, $"{m_simulated.Uuid} cannot notify.");
        }
        m_asIndication = asIndication;
        if (!unsubscribe && !m_listening)
        {
            m_simulated.Notified += OnNotified;
            m_listening = true;
        }
        else if (unsubscribe && m_listening)
        {
            m_simulated.Notified -= OnNotified;
            m_listening = false;
        }
    }

    private void OnNotified(SimulatedCharacteristic characteristic, byte[] value)
    {
        (m_asIndication ? Indicated : Notified)?.Invoke(this, new CharacteristicValueEventArgs(value));
    }
}
