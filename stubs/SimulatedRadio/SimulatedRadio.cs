// Stand-in: a simulated Bluetooth LE radio. It replaces the machine's Bluetooth hardware for the
// WinRT stand-in, the BlueGiga driver stand-in and the Windows Bluetooth radio API stand-in, which
// all read or drive the same radio.
using System.Runtime.InteropServices;

namespace SimulatedBluetooth;

/// <summary>
/// The air around this machine: the host's own Bluetooth adapter (on or off), a BlueGiga USB
/// dongle that may be plugged in, and the peripherals in range. Added, Removed and Updated are
/// raised on the caller's thread when a peripheral comes into range, leaves it or changes.
/// </summary>
public sealed class SimulatedRadio
{
    private readonly object m_lock = new object();
    private readonly List<SimulatedPeripheral> m_peripherals = new List<SimulatedPeripheral>();

    /// <summary>
    /// The radio that the stand-ins' static entry points (watchers, FromIdAsync, the USB bus)
    /// look at.
    /// </summary>
    public static SimulatedRadio Default { get; } = new SimulatedRadio();

    /// <summary>
    /// Default's host adapter as the Windows Bluetooth radio API stand-in asks for it: its LMP
    /// version while it is on, -1 while it is off.
    /// </summary>
    private static readonly HostAdapterLmpVersion s_hostAdapterLmpVersion = () => Default.IsOn ? Default.LmpVersion : -1;

    static SimulatedRadio()
    {
        RegisterHostAdapter(s_hostAdapterLmpVersion);
    }

    private delegate int HostAdapterLmpVersion();

    [DllImport("bthprops.cpl", EntryPoint = "simulated_radio_register")]
    private static extern void RegisterHostAdapter(HostAdapterLmpVersion lmpVersion);

    /// <summary>
    /// Whether the host's own adapter is switched on. While it is off the WinRT view sees no
    /// peripheral and reaches none, and the Windows Bluetooth API lists no radio; the dongle is
    /// not affected.
    /// </summary>
    public bool IsOn { get; set; } = true;

    /// <summary>
    /// The link-manager protocol version of the host's adapter; 9 is Bluetooth 5.0, and below 6
    /// (Bluetooth 4.0) there is no Low Energy.
    /// </summary>
    public int LmpVersion { get; set; } = 9;

    /// <summary>
    /// Whether a BlueGiga USB dongle is plugged in.
    /// </summary>
    public bool DonglePresent { get; set; }

    public event Action<SimulatedPeripheral> PeripheralAdded;
    public event Action<SimulatedPeripheral> PeripheralRemoved;
    public event Action<SimulatedPeripheral> PeripheralUpdated;

    /// <summary>
    /// A snapshot of the peripherals in range.
    /// </summary>
    public IReadOnlyList<SimulatedPeripheral> Peripherals
    {
        get
        {
            lock (m_lock)
            {
                return m_peripherals.ToArray();
            }
        }
    }

    /// <summary>
    /// Brings a peripheral into range.
    /// </summary>
    public void Add(SimulatedPeripheral peripheral)
    {
        lock (m_lock)
        {
            if (peripheral.Radio != null)
            {
                throw new InvalidOperationException("The peripheral is already in range of a radio.");
            }
            peripheral.Radio = this;
            m_peripherals.Add(peripheral);
        }
        PeripheralAdded?.Invoke(peripheral);
    }

    /// <summary>
    /// Takes a peripheral out of range; its links drop.
    /// </summary>
    public void Remove(SimulatedPeripheral peripheral)
    {
        lock (m_lock)
        {
            if (!m_peripherals.Remove(peripheral))
            {
                return;
            }
        }
        peripheral.DropLink();
        peripheral.Radio = null;
        PeripheralRemoved?.Invoke(peripheral);
    }

    /// <summary>
    /// The peripheral in range with this id, or null.
    /// </summary>
    public SimulatedPeripheral Find(string id)
    {
        lock (m_lock)
        {
            return m_peripherals.FirstOrDefault(p => p.Id == id);
        }
    }

    /// <summary>
    /// The peripheral in range with this 48-bit address, or null.
    /// </summary>
    public SimulatedPeripheral Find(ulong address)
    {
        lock (m_lock)
        {
            return m_peripherals.FirstOrDefault(p => p.Address == address);
        }
    }

    internal void RaiseUpdated(SimulatedPeripheral peripheral)
    {
        PeripheralUpdated?.Invoke(peripheral);
    }
}
