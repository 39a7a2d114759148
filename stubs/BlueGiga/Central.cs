// Stand-in for the BlueGiga BLED112 driver: the central role of the dongle, over the simulated
// radio's dongle.
using IxsavioDevices.BLE.BGAPI;
using SimulatedBluetooth;

namespace IxsavioDevices.BLE;

/// <summary>
/// The dongle as a central. While scanning it reports the peripherals in range through
/// PeripheralFound, their changes through each Peripheral's Updated and their leaving through
/// PeripheralLost. The dongle being unplugged and plugged in again is reported through
/// ConnectionLost and ConnectionRestored (looked at every 200 ms).
/// </summary>
public class Central : IDisposable
{
    private readonly object m_lock = new object();
    private readonly SimulatedRadio m_radio;
    private readonly Dictionary<SimulatedPeripheral, Peripheral> m_seen = new Dictionary<SimulatedPeripheral, Peripheral>();
    private readonly HashSet<Peripheral> m_connected = new HashSet<Peripheral>();
    private readonly Timer m_dongleTimer;
    private bool m_donglePresent;
    private bool m_scanning;
    private bool m_closed;

    public Central(CentralAdapterConnectionStateChangEventHandler connectionLost, CentralAdapterConnectionStateChangEventHandler connectionRestored)
    {
        m_radio = SimulatedRadio.Default;
        ConnectionLost += connectionLost;
        ConnectionRestored += connectionRestored;
        m_donglePresent = m_radio.DonglePresent;
        m_dongleTimer = new Timer(_ => CheckDongle(), null, 200, 200);
    }

    public event PeripheralInfoReceivedEventHandler PeripheralFound;
    public event PeripheralInfoReceivedEventHandler PeripheralLost;
    public event CentralAdapterConnectionStateChangEventHandler ConnectionLost;
    public event CentralAdapterConnectionStateChangEventHandler ConnectionRestored;

    internal SimulatedRadio Radio => m_radio;

    /// <summary>
    /// Whether the dongle bonds with the peripherals it connects to.
    /// </summary>
    internal bool IsBondable { get; private set; }

    public void StartScan()
    {
        EnsureDongle();
        lock (m_lock)
        {
            if (m_scanning)
            {
                return;
            }
            m_scanning = true;
            m_radio.PeripheralAdded += OnAdded;
            m_radio.PeripheralRemoved += OnRemoved;
            m_radio.PeripheralUpdated += OnUpdated;
        }
        // The advertisements of the peripherals already in range arrive one scan window (50 ms)
        // after the command returns.
        Task.Delay(50).ContinueWith(_ =>
        {
            foreach (SimulatedPeripheral peripheral in m_radio.Peripherals)
            {
                OnAdded(peripheral);
            }
        });
    }

    public void StopScan()
    {
        lock (m_lock)
        {
            if (!m_scanning)
            {
                return;
            }
            m_scanning = false;
            m_radio.PeripheralAdded -= OnAdded;
            m_radio.PeripheralRemoved -= OnRemoved;
            m_radio.PeripheralUpdated -= OnUpdated;
            m_seen.Clear();
        }
    }

    public void SetBondableMode()
    {
        EnsureDongle();
        IsBondable = true;
    }

    public void Close()
    {
        StopScan();
        m_closed = true;
    }

    public void Dispose()
    {
        Close();
        m_dongleTimer.Dispose();
    }

    /// <summary>
    /// Throws when the dongle is not plugged in.
    /// </summary>
    internal void EnsureDongle()
    {
        if (m_closed || !m_radio.DonglePresent)
        {
            throw new BGAPIException(BGAPIException.DongleNotFound, "The BLED112 dongle is not available.");
        }
    }

    /// <summary>
    /// Keeps track of the peripherals the dongle holds a link to, so that they lose it when the
    /// dongle goes away.
    /// </summary>
    internal void SetConnected(Peripheral peripheral, bool connected)
    {
        lock (m_lock)
        {
            if (connected)
            {
                m_connected.Add(peripheral);
            }
            else
            {
                m_connected.Remove(peripheral);
            }
        }
    }

    private void OnAdded(SimulatedPeripheral simulated)
    {
        Peripheral peripheral;
        lock (m_lock)
        {
            if (!m_scanning || !m_donglePresent || m_seen.ContainsKey(simulated))
            {
                return;
            }
            peripheral = new Peripheral(this, simulated);
            m_seen.Add(simulated, peripheral);
        }
        PeripheralFound?.Invoke(this, new PeripheralInfoReceivedEventArgs(peripheral, peripheral.Rssi));
    }

    private void OnRemoved(SimulatedPeripheral simulated)
    {
        Peripheral peripheral;
        lock (m_lock)
        {
            if (!m_seen.Remove(simulated, out peripheral))
            {
                return;
            }
        }
        PeripheralLost?.Invoke(this, new PeripheralInfoReceivedEventArgs(peripheral, peripheral.Rssi));
    }

    private void OnUpdated(SimulatedPeripheral simulated)
    {
        Peripheral peripheral;
        lock (m_lock)
        {
            if (!m_seen.TryGetValue(simulated, out peripheral))
            {
                return;
            }
        }
        peripheral.OnUpdated();
    }

    private void CheckDongle()
    {
        bool present = m_radio.DonglePresent;
        if (present == m_donglePresent || m_closed)
        {
            return;
        }
        m_donglePresent = present;
        if (present)
        {
            ConnectionRestored?.Invoke(this, new CentralAdapterConnectionStateChangeEventArgs());
            return;
        }
        Peripheral[] connected;
        lock (m_lock)
        {
            m_seen.Clear();
            connected = m_connected.ToArray();
        }
        foreach (Peripheral peripheral in connected)
        {
            peripheral.OnLinkLost();
        }
        ConnectionLost?.Invoke(this, new CentralAdapterConnectionStateChangeEventArgs());
    }
}
