// Stand-in for the Windows Runtime API (Windows.Devices.Enumeration) over the simulated radio:
// device information, the device watcher that follows the radio's peripherals, and thumbnails.
using SimulatedBluetooth;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Enumeration;

public enum DeviceInformationKind
{
    AssociationEndpoint,
}

public enum DeviceWatcherStatus
{
    Created,
    Started,
    EnumerationCompleted,
    Stopping,
    Stopped,
}

public enum DeviceAccessStatus
{
    Allowed,
    DeniedBySystem,
}

/// <summary>
/// What the system knows of a device: its id, its properties as last read or updated, and its
/// pairing.
/// </summary>
public sealed class DeviceInformation
{
    internal const string NameKey = "System.ItemNameDisplay";
    internal const string IsPairedKey = "System.Devices.Aep.IsPaired";
    internal const string IsConnectableKey = "System.Devices.Aep.Bluetooth.Le.IsConnectable";
    internal const string IsConnectedKey = "System.Devices.Aep.Bluetooth.Le.IsConnected";
    internal const string SignalStrengthKey = "System.Devices.Aep.SignalStrength";

    private readonly Dictionary<string, object> m_properties;

    internal DeviceInformation(SimulatedPeripheral peripheral, DeviceInformationKind kind)
    {
        Peripheral = peripheral;
        Id = peripheral.Id;
        Kind = kind;
        m_properties = ReadProperties(peripheral);
        Pairing = new DeviceInformationPairing(this);
    }

    public string Id { get; }

    public string Name => (string)m_properties[NameKey];

    public DeviceInformationKind Kind { get; }

    /// <summary>
    /// Association endpoints are never a default device.
    /// </summary>
    public bool IsDefault => false;

    public IReadOnlyDictionary<string, object> Properties => m_properties;

    public DeviceInformationPairing Pairing { get; }

    internal SimulatedPeripheral Peripheral { get; }

    /// <summary>
    /// Watches the endpoints in range of the default radio. Every simulated peripheral is a
    /// Bluetooth LE endpoint that can pair, so the filter and the extra properties select all
    /// of them; each carries the same property set.
    /// </summary>
    public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
    {
        return new DeviceWatcher(SimulatedRadio.Default, kind);
    }

    /// <summary>
    /// Applies the properties an update carries.
    /// </summary>
    public void Update(DeviceInformationUpdate updateInfo)
    {
        if (updateInfo.Id != Id)
        {
            throw new ArgumentException("The update is for another device.", nameof(updateInfo));
        }
        foreach (KeyValuePair<string, object> property in updateInfo.Properties)
        {
            m_properties[property.Key] = property.Value;
        }
    }

    public IAsyncOperation<DeviceThumbnail> GetGlyphThumbnailAsync()
    {
        return AsyncOperation.Run(() => new DeviceThumbnail(Peripheral.Glyph ?? Array.Empty<byte>()));
    }

    internal static Dictionary<string, object> ReadProperties(SimulatedPeripheral peripheral)
    {
        return new Dictionary<string, object>
        {
            [NameKey] = peripheral.Name,
            [IsPairedKey] = peripheral.IsPaired,
            [IsConnectableKey] = peripheral.IsConnectable,
            [IsConnectedKey] = peripheral.IsConnected,
            [SignalStrengthKey] = (int)peripheral.Rssi,
        };
    }
}

/// <summary>
/// The changed properties of a device, as the watcher reports them.
/// </summary>
public sealed class DeviceInformationUpdate
{
    internal DeviceInformationUpdate(SimulatedPeripheral peripheral, DeviceInformationKind kind, bool removed)
    {
        Id = peripheral.Id;
        Kind = kind;
        Properties = removed ? new Dictionary<string, object>() : DeviceInformation.ReadProperties(peripheral);
    }

    public string Id { get; }

    public DeviceInformationKind Kind { get; }

    public IReadOnlyDictionary<string, object> Properties { get; }
}

/// <summary>
/// The device's glyph image. Disposable like the Windows stream it stands for; it holds only
/// a copy of the glyph's bytes, so disposing releases nothing.
/// </summary>
public sealed class DeviceThumbnail : IDisposable
{
    private readonly byte[] m_bytes;

    internal DeviceThumbnail(byte[] bytes)
    {
        m_bytes = (byte[])bytes.Clone();
    }

    public IInputStream GetInputStreamAt(ulong position)
    {
        return new ByteInputStream(m_bytes, position);
    }

    public void Dispose()
    {
    }
}

/// <summary>
/// Follows the peripherals in range of a radio while its host adapter is on. Start reports
/// each peripheral already in range through Added, then EnumerationCompleted; after that,
/// peripherals coming, changing and leaving are reported through Added, Updated and Removed
/// until Stop, which ends with Stopped. Events are raised one at a time, in order, on the
/// thread pool.
/// </summary>
public sealed class DeviceWatcher
{
    private readonly object m_lock = new object();
    private readonly SimulatedRadio m_radio;
    private readonly DeviceInformationKind m_kind;
    private readonly HashSet<string> m_reported = new HashSet<string>();
    private Task m_queue = Task.CompletedTask;
    private volatile DeviceWatcherStatus m_status = DeviceWatcherStatus.Created;

    internal DeviceWatcher(SimulatedRadio radio, DeviceInformationKind kind)
    {
        m_radio = radio;
        m_kind = kind;
    }

    public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
    public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
    public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
    public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
    public event TypedEventHandler<DeviceWatcher, object> Stopped;

    public DeviceWatcherStatus Status => m_status;

    /// <summary>
    /// Throws InvalidOperationException unless the watcher is new or stopped.
    /// </summary>
    public void Start()
    {
        lock (m_lock)
        {
            if (m_status != DeviceWatcherStatus.Created && m_status != DeviceWatcherStatus.Stopped)
            {
                throw new InvalidOperationException("The watcher is already started.");
            }
            m_status = DeviceWatcherStatus.Started;
            m_radio.PeripheralAdded += OnPeripheralAdded;
            m_radio.PeripheralUpdated += OnPeripheralUpdated;
            m_radio.PeripheralRemoved += OnPeripheralRemoved;
            Post(() =>
            {
                foreach (SimulatedPeripheral peripheral in m_radio.Peripherals)
                {
                    ReportAdded(peripheral);
                }
                if (IsRunning)
                {
                    m_status = DeviceWatcherStatus.EnumerationCompleted;
                    EnumerationCompleted?.Invoke(this, null);
                }
            });
        }
    }

    /// <summary>
    /// Throws InvalidOperationException unless the watcher is started.
    /// </summary>
    public void Stop()
    {
        lock (m_lock)
        {
            if (!IsRunning)
            {
                throw new InvalidOperationException("The watcher is not started.");
            }
            m_status = DeviceWatcherStatus.Stopping;
            m_radio.PeripheralAdded -= OnPeripheralAdded;
            m_radio.PeripheralUpdated -= OnPeripheralUpdated;
            m_radio.PeripheralRemoved -= OnPeripheralRemoved;
            Post(() =>
            {
                m_reported.Clear();
                m_status = DeviceWatcherStatus.Stopped;
                Stopped?.Invoke(this, null);
            });
        }
    }

    private bool IsRunning => m_status == DeviceWatcherStatus.Started || m_status == DeviceWatcherStatus.EnumerationCompleted;

    private void OnPeripheralAdded(SimulatedPeripheral peripheral)
    {
        Post(() => ReportAdded(peripheral));
    }

    private void OnPeripheralUpdated(SimulatedPeripheral peripheral)
    {
        Post(() =>
        {
            if (IsRunning && m_reported.Contains(peripheral.Id))
            {
                Updated?.Invoke(this, new DeviceInformationUpdate(peripheral, m_kind, false));
            }
        });
    }

    private void OnPeripheralRemoved(SimulatedPeripheral peripheral)
    {
        Post(() =>
        {
            if (IsRunning && m_reported.Remove(peripheral.Id))
            {
                Removed?.Invoke(this, new DeviceInformationUpdate(peripheral, m_kind, true));
            }
        });
    }

    /// <summary>
    /// Reports a peripheral once, while it is in range and the host adapter is on.
    /// </summary>
    private void ReportAdded(SimulatedPeripheral peripheral)
    {
        if (IsRunning && m_radio.IsOn && peripheral.Radio == m_radio && m_reported.Add(peripheral.Id))
        {
            Added?.Invoke(this, new DeviceInformation(peripheral, m_kind));
        }
    }

    /// <summary>
    /// Queues an event behind those already queued; a handler that throws does not stop the
    /// ones after it.
    /// </summary>
    private void Post(Action raise)
    {
        lock (m_lock)
        {
            m_queue = m_queue.ContinueWith(_ => raise(), TaskScheduler.Default);
        }
    }
}
