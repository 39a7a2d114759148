// Stand-in for the Windows Runtime API (Windows.Devices.Bluetooth) over the simulated radio: a
// Bluetooth LE device opened by id or address, its connection and its GATT services.
using SimulatedBluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth;

public enum BluetoothCacheMode
{
    Cached,
    Uncached,
}

public enum BluetoothConnectionStatus
{
    Disconnected,
    Connected,
}

/// <summary>
/// A Bluetooth LE device. Opening it does not connect; the first GATT request that needs the
/// device opens a link, which this object holds until it is disposed or the link drops (the
/// next request then opens a new one). ConnectionStatus is the peripheral's, shared by every
/// object opened on it.
/// </summary>
public sealed class BluetoothLEDevice : IDisposable
{
    private readonly object m_lock = new object();
    private readonly SimulatedPeripheral m_peripheral;
    private IReadOnlyList<GattDeviceService> m_cachedServices;
    private bool m_holdsLink;
    private bool m_disposed;

    private BluetoothLEDevice(SimulatedPeripheral peripheral)
    {
        m_peripheral = peripheral;
        DeviceInformation = new DeviceInformation(peripheral, DeviceInformationKind.AssociationEndpoint);
        m_peripheral.ConnectionChanged += OnConnectionChanged;
    }

    /// <summary>
    /// Raised when the device connects or disconnects.
    /// </summary>
    public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

    public string DeviceId => m_peripheral.Id;

    public string Name => m_peripheral.Name;

    public ulong BluetoothAddress => m_peripheral.Address;

    public BluetoothConnectionStatus ConnectionStatus => m_peripheral.IsConnected ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected;

    public DeviceInformation DeviceInformation { get; }

    /// <summary>
    /// Completes with null when no peripheral with this id is in range of the default radio,
    /// or its host adapter is off.
    /// </summary>
    public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId)
    {
        return AsyncOperation.Run(() => Open(SimulatedRadio.Default.Find(deviceId)));
    }

    /// <summary>
    /// Completes with null when no peripheral with this address is in range of the default
    /// radio, or its host adapter is off.
    /// </summary>
    public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
    {
        return AsyncOperation.Run(() => Open(SimulatedRadio.Default.Find(bluetoothAddress)));
    }

    /// <summary>
    /// Cached answers from the services found before, when there are any, without reaching the
    /// device; otherwise the device is reached and its services read.
    /// </summary>
    public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode)
    {
        return AsyncOperation.Run(() =>
        {
            IReadOnlyList<GattDeviceService> cached = m_cachedServices;
            if (cacheMode == BluetoothCacheMode.Cached && cached != null)
            {
                return new GattDeviceServicesResult(GattCommunicationStatus.Success, cached);
            }
            if (!EnsureLink())
            {
                return new GattDeviceServicesResult(GattCommunicationStatus.Unreachable, Array.Empty<GattDeviceService>());
            }
            GattDeviceService[] services = m_peripheral.Services.Select(s => new GattDeviceService(this, s)).ToArray();
            m_cachedServices = services;
            return new GattDeviceServicesResult(GattCommunicationStatus.Success, services);
        });
    }

    public IAsyncOperation<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid)
    {
        return GetGattServicesForUuidAsync(serviceUuid, BluetoothCacheMode.Cached);
    }

    public IAsyncOperation<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid, BluetoothCacheMode cacheMode)
    {
        return AsyncOperation.Run(async () =>
        {
            GattDeviceServicesResult all = await GetGattServicesAsync(cacheMode);
            return new GattDeviceServicesResult(all.Status, all.Services.Where(s => s.Uuid == serviceUuid).ToArray());
        });
    }

    /// <summary>
    /// Releases the link this object holds.
    /// </summary>
    public void Dispose()
    {
        bool release;
        lock (m_lock)
        {
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;
            release = m_holdsLink;
            m_holdsLink = false;
        }
        m_peripheral.ConnectionChanged -= OnConnectionChanged;
        if (release)
        {
            m_peripheral.Disconnect();
        }
    }

    /// <summary>
    /// Holds a link to the device, opening one when none is held; false when the host adapter
    /// is off or the device cannot be reached.
    /// </summary>
    internal bool EnsureLink()
    {
        SimulatedRadio radio = m_peripheral.Radio;
        if (radio == null || !radio.IsOn)
        {
            return false;
        }
        lock (m_lock)
        {
            if (!m_holdsLink)
            {
                m_holdsLink = m_peripheral.Connect();
            }
            return m_holdsLink;
        }
    }

    private static BluetoothLEDevice Open(SimulatedPeripheral peripheral)
    {
        SimulatedRadio radio = peripheral?.Radio;
        if (radio == null || !radio.IsOn)
        {
            return null;
        }
        return new BluetoothLEDevice(peripheral);
    }

    private void OnConnectionChanged(SimulatedPeripheral peripheral)
    {
        if (!peripheral.IsConnected)
        {
            lock (m_lock)
            {
                m_holdsLink = false;
            }
        }
        ConnectionStatusChanged?.Invoke(this, null);
    }
}
