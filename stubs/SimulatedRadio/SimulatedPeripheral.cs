// Stand-in: a simulated Bluetooth LE peripheral held by the simulated radio.
namespace SimulatedBluetooth;

/// <summary>
/// How a peripheral wants to be paired.
/// </summary>
public enum SimulatedPairingKind
{
    /// <summary>Pairs without any ceremony.</summary>
    None,
    /// <summary>The central only confirms.</summary>
    ConfirmOnly,
    /// <summary>The central must give the PIN the peripheral expects.</summary>
    ProvidePin,
}

/// <summary>
/// A peripheral: identity, advertisement (name, RSSI, connectable), links, pairing and a GATT
/// table of services and characteristics. Changes of name, RSSI, pairing and connection are
/// reported through the radio's PeripheralUpdated.
/// </summary>
public class SimulatedPeripheral
{
    private readonly object m_lock = new object();
    private readonly List<SimulatedService> m_services = new List<SimulatedService>();
    private string m_name;
    private short m_rssi = -60;
    private bool m_isPaired;
    private int m_links;

    /// <summary>
    /// The id defaults to the form the system gives a Bluetooth LE association endpoint: the
    /// local adapter's address, a '-', then the peripheral's address as 12 hex digits.
    /// </summary>
    public SimulatedPeripheral(ulong address, string name, string id = null)
    {
        Address = address & 0xFFFFFFFFFFFF;
        m_name = name;
        Id = id ?? string.Format("BluetoothLE#BluetoothLE001a7dda7113-{0:x12}", Address);
    }

    public string Id { get; }

    /// <summary>
    /// The 48-bit device address.
    /// </summary>
    public ulong Address { get; }

    /// <summary>
    /// The radio whose range the peripheral is in, or null when out of range.
    /// </summary>
    public SimulatedRadio Radio { get; internal set; }

    public string Name
    {
        get { return m_name; }
        set { m_name = value; RaiseUpdated(); }
    }

    /// <summary>
    /// Received signal strength in dBm.
    /// </summary>
    public short Rssi
    {
        get { return m_rssi; }
        set { m_rssi = value; RaiseUpdated(); }
    }

    public bool IsConnectable { get; set; } = true;

    /// <summary>
    /// Image bytes the system shows as the device's glyph.
    /// </summary>
    public byte[] Glyph { get; set; } = Array.Empty<byte>();

    public SimulatedPairingKind PairingKind { get; set; }

    /// <summary>
    /// The PIN expected when PairingKind is ProvidePin.
    /// </summary>
    public string Pin { get; set; }

    public bool IsPaired => m_isPaired;

    public bool IsConnected => m_links > 0;

    /// <summary>
    /// Raised when the peripheral becomes connected or disconnected.
    /// </summary>
    public event Action<SimulatedPeripheral> ConnectionChanged;

    public IReadOnlyList<SimulatedService> Services
    {
        get
        {
            lock (m_lock)
            {
                return m_services.ToArray();
            }
        }
    }

    public SimulatedService AddService(Guid uuid)
    {
        SimulatedService service = new SimulatedService(this, uuid);
        lock (m_lock)
        {
            m_services.Add(service);
        }
        return service;
    }

    /// <summary>
    /// Opens one link to the peripheral. Fails when it is out of range or not connectable.
    /// Each successful Connect is closed by one Disconnect; the peripheral stays connected while
    /// any link is open.
    /// </summary>
    public bool Connect()
    {
        bool changed;
        lock (m_lock)
        {
            if (Radio == null || !IsConnectable)
            {
                return false;
            }
            changed = m_links++ == 0;
        }
        if (changed)
        {
            OnConnectionChanged();
        }
        return true;
    }

    /// <summary>
    /// Closes one link opened by Connect.
    /// </summary>
    public void Disconnect()
    {
        bool changed;
        lock (m_lock)
        {
            if (m_links == 0)
            {
                return;
            }
            changed = --m_links == 0;
        }
        if (changed)
        {
            OnConnectionChanged();
        }
    }

    /// <summary>
    /// Drops every link at once, unexpectedly for the centrals holding them.
    /// </summary>
    public void DropLink()
    {
        bool changed;
        lock (m_lock)
        {
            changed = m_links > 0;
            m_links = 0;
        }
        if (changed)
        {
            OnConnectionChanged();
        }
    }

    /// <summary>
    /// Bonds with the central. With ProvidePin the given PIN must be the expected one.
    /// </summary>
    public bool Pair(string pin = null)
    {
        if (PairingKind == SimulatedPairingKind.ProvidePin && pin != Pin)
        {
            return false;
        }
        m_isPaired = true;
        RaiseUpdated();
        return true;
    }

    public void Unpair()
    {
        m_isPaired = false;
        RaiseUpdated();
    }

    private void OnConnectionChanged()
    {
        ConnectionChanged?.Invoke(this);
        RaiseUpdated();
    }

    private void RaiseUpdated()
    {
        Radio?.RaiseUpdated(this);
    }
}
