// Stand-in for the BlueGiga BLED112 driver: a peripheral reached through the dongle, over a
// simulated peripheral.
using IxsavioDevices.BLE.BGAPI;
using SimulatedBluetooth;

namespace IxsavioDevices.BLE;

/// <summary>
/// A peripheral seen by the dongle or named by its address. Connect opens a link through the
/// dongle, bonds when the central is bondable, and discovers the GATT table into Services.
/// </summary>
public class Peripheral
{
    private readonly object m_lock = new object();
    private readonly Central m_central;
    private SimulatedPeripheral m_simulated;
    private Dictionary<string, Service> m_services;
    private bool m_connected;

    /// <summary>
    /// A peripheral known only by the address in the info; it is looked up in range on Connect.
    /// </summary>
    public Peripheral(Central central, AdvertisedInfo info)
    {
        m_central = central;
        Info = info;
        Address = info.address;
    }

    internal Peripheral(Central central, SimulatedPeripheral simulated)
    {
        m_central = central;
        m_simulated = simulated;
        Address = FormatAddress(simulated.Address);
        Info = new AdvertisedInfo
        {
            address = Address,
            connectableAdvertisementPacket = (byte)(simulated.IsConnectable ? 1 : 0),
        };
    }

    public event PeripheralInfoReceivedEventHandler Updated;
    public event PeripheralConnectedEventHandler DeviceConnected;
    public event PeripheralDisconnectedEventHandler DeviceDisconnected;
    public event PeripheralInfoReceivedEventHandler RSSIUpdated;

    public string Address { get; }

    public AdvertisedInfo Info { get; }

    public string Name => Simulated?.Name ?? string.Empty;

    /// <summary>
    /// The bond's handle, or 0xFF when the peripheral is not bonded.
    /// </summary>
    public byte BondingHandle => Simulated?.IsPaired == true ? (byte)0 : (byte)0xFF;

    /// <summary>
    /// The GATT services found by Connect, by UUID ("0000180F-0000-1000-8000-00805F9B34FB");
    /// null until then.
    /// </summary>
    public IReadOnlyDictionary<string, Service> Services => m_services;

    internal sbyte Rssi => (sbyte)Math.Clamp((int)(Simulated?.Rssi ?? -127), sbyte.MinValue, sbyte.MaxValue);

    private SimulatedPeripheral Simulated
    {
        get
        {
            if (m_simulated == null)
            {
                m_simulated = m_central.Radio.Find(ParseAddress(Address));
            }
            return m_simulated;
        }
    }

    /// <summary>
    /// Opens the link and discovers the services; throws BGAPIException when the dongle is gone
    /// or the peripheral cannot be reached.
    /// </summary>
    public void Connect(bool refreshCache)
    {
        m_central.EnsureDongle();
        SimulatedPeripheral simulated = Simulated;
        lock (m_lock)
        {
            if (m_connected)
            {
                return;
            }
            if (simulated == null || !simulated.Connect())
            {
                throw new BGAPIException(BGAPIException.NotConnected, $"Could not connect to {Address}.");
            }
            m_connected = true;
            simulated.ConnectionChanged += OnConnectionChanged;
        }
        m_central.SetConnected(this, true);
        if (m_central.IsBondable && !simulated.IsPaired)
        {
            simulated.Pair();
        }
        if (m_services == null || refreshCache)
        {
            m_services = simulated.Services.ToDictionary(s => Key(s.Uuid), s => new Service(this, s));
        }
        DeviceConnected?.Invoke(this);
    }

    public void Disconnect()
    {
        if (ReleaseLink(true))
        {
            DeviceDisconnected?.Invoke(this, new PeripheralDisconnectedEventArgs());
        }
    }

    /// <summary>
    /// Asks for the signal strength; it comes back through RSSIUpdated.
    /// </summary>
    public void GetRSSI()
    {
        EnsureConnected();
        RSSIUpdated?.Invoke(this, new PeripheralInfoReceivedEventArgs(this, Rssi));
    }

    public Service FindServiceByUUID(string uuid)
    {
        if (m_services == null)
        {
            throw new BGAPIException(BGAPIException.NotConnected, "The services are not discovered yet.");
        }
        m_services.TryGetValue(Key(Guid.Parse(uuid)), out Service service);
        return service;
    }

    internal static string Key(Guid uuid)
    {
        return uuid.ToString("D").ToUpperInvariant();
    }

    internal bool IsConnected => m_connected;

    internal void EnsureConnected()
    {
        m_central.EnsureDongle();
        if (!m_connected)
        {
            throw new BGAPIException(BGAPIException.NotConnected, $"{Address} is not connected.");
        }
    }

    internal void OnUpdated()
    {
        Updated?.Invoke(this, new PeripheralInfoReceivedEventArgs(this, Rssi));
    }

    /// <summary>
    /// The dongle went away: the link is gone without a disconnect being asked for.
    /// </summary>
    internal void OnLinkLost()
    {
        if (ReleaseLink(true))
        {
            DeviceDisconnected?.Invoke(this, new PeripheralDisconnectedEventArgs());
        }
    }

    private bool ReleaseLink(bool closeLink)
    {
        SimulatedPeripheral simulated;
        lock (m_lock)
        {
            if (!m_connected)
            {
                return false;
            }
            m_connected = false;
            simulated = m_simulated;
            simulated.ConnectionChanged -= OnConnectionChanged;
        }
        m_central.SetConnected(this, false);
        if (closeLink)
        {
            simulated.Disconnect();
        }
        return true;
    }

    /// <summary>
    /// The peripheral dropped its links (it went out of range or was switched off).
    /// </summary>
    private void OnConnectionChanged(SimulatedPeripheral simulated)
    {
        if (!simulated.IsConnected && ReleaseLink(false))
        {
            DeviceDisconnected?.Invoke(this, new PeripheralDisconnectedEventArgs());
        }
    }

    private static string FormatAddress(ulong address)
    {
        return string.Join(":", Enumerable.Range(0, 6).Select(i => ((address >> (8 * (5 - i))) & 0xFF).ToString("X2")));
    }

    private static ulong ParseAddress(string address)
    {
        return Convert.ToUInt64(address.Replace(":", string.Empty).Replace("-", string.Empty), 16);
    }
}
