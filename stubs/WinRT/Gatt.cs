// Stand-in for the Windows Runtime API (Windows.Devices.Bluetooth.GenericAttributeProfile) over
// the simulated radio: GATT services and characteristics of a simulated peripheral, read,
// write and notifications.
using SimulatedBluetooth;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile;

/// <summary>
/// GATT client types that serve discovery, reads, writes and subscriptions from a simulated
/// peripheral through its device's link, keeping per-object caches of the characteristics found and
/// of the last value read or pushed.
/// </summary>
public enum GattCommunicationStatus
{
    Success,
    Unreachable,
    ProtocolError,
}

public enum GattWriteOption
{
    WriteWithResponse,
    WriteWithoutResponse,
}

public enum GattClientCharacteristicConfigurationDescriptorValue
{
    None,
    Notify,
    Indicate,
}

/// <summary>
/// Characteristic properties, with the bit values of the characteristic declaration and the
/// extended ones above them.
/// </summary>
[Flags]
public enum GattCharacteristicProperties : uint
{
    Broadcast = 0x001,
    Read = 0x002,
    WriteWithoutResponse = 0x004,
    Write = 0x008,
    Notify = 0x010,
    Indicate = 0x020,
    AuthenticatedSignedWrites = 0x040,
    ExtendedProperties = 0x080,
    ReliableWrites = 0x100,
    WritableAuxiliaries = 0x200,
}

/// <summary>
/// The Bluetooth SIG's assigned numbers, on the Bluetooth base UUID.
/// </summary>
internal static class SigUuid
{
    internal static Guid From16Bit(ushort shortUuid)
    {
        return new Guid(string.Format("0000{0:x4}-0000-1000-8000-00805f9b34fb", shortUuid));
    }
}

public static class GattServiceUuids
{
    /// <summary>
    /// Only the battery service UUID is defined here; the Windows class has properties for many
    /// more assigned services.
    /// </summary>
    public static Guid Battery { get; } = SigUuid.From16Bit(0x180F);
}

public static class GattCharacteristicUuids
{
    public static Guid BatteryLevel { get; } = SigUuid.From16Bit(0x2A19);
}

/// <summary>
/// ATT error codes a simulated peripheral answers with.
/// </summary>
internal static class AttError
{
    internal const byte ReadNotPermitted = 0x02;
}

public sealed class GattDeviceServicesResult
{
    internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
    {
        Status = status;
        Services = services;
    }

    public GattCommunicationStatus Status { get; }

    /// <summary>
    /// Always null in this stub; in Windows it holds the ATT error byte when Status is
    /// ProtocolError.
    /// </summary>
    public byte? ProtocolError => null;

    public IReadOnlyList<GattDeviceService> Services { get; }
}

public sealed class GattCharacteristicsResult
{
    internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
    {
        Status = status;
        Characteristics = characteristics;
    }

    public GattCommunicationStatus Status { get; }

    /// <summary>
    /// Fixed at null here too, unlike Windows, which reports the ATT error byte on a protocol
    /// error.
    /// </summary>
    public byte? ProtocolError => null;

    public IReadOnlyList<GattCharacteristic> Characteristics { get; }
}

public sealed class GattReadResult
{
    internal GattReadResult(GattCommunicationStatus status, byte? protocolError, IBuffer value)
    {
        Status = status;
        ProtocolError = protocolError;
        Value = value;
    }

    public GattCommunicationStatus Status { get; }

    public byte? ProtocolError { get; }

    public IBuffer Value { get; }
}

public sealed class GattValueChangedEventArgs
{
    internal GattValueChangedEventArgs(IBuffer characteristicValue, DateTimeOffset timestamp)
    {
        CharacteristicValue = characteristicValue;
        Timestamp = timestamp;
    }

    public IBuffer CharacteristicValue { get; }

    public DateTimeOffset Timestamp { get; }
}

/// <summary>
/// A primary service of a device; its requests reach the device through the device's link.
/// </summary>
public sealed class GattDeviceService : IDisposable
{
    private readonly BluetoothLEDevice m_device;
    private readonly SimulatedService m_service;
    private IReadOnlyList<GattCharacteristic> m_cachedCharacteristics;
    private bool m_disposed;

    internal GattDeviceService(BluetoothLEDevice device, SimulatedService service)
    {
        m_device = device;
        m_service = service;
    }

    public Guid Uuid => m_service.Uuid;

    internal BluetoothLEDevice Device => m_device;

    /// <summary>
    /// Allowed while the host adapter is on.
    /// </summary>
    public IAsyncOperation<DeviceAccessStatus> RequestAccessAsync()
    {
        return AsyncOperation.Run(() =>
        {
            SimulatedRadio radio = m_service.Peripheral.Radio;
            return radio != null && radio.IsOn ? DeviceAccessStatus.Allowed : DeviceAccessStatus.DeniedBySystem;
        });
    }

    /// <summary>
    /// Cached answers from the characteristics found before, when there are any; otherwise the
    /// device is reached and the service's characteristics read.
    /// </summary>
    public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync(BluetoothCacheMode cacheMode)
    {
        return AsyncOperation.Run(() =>
        {
            ObjectDisposedException.ThrowIf(m_disposed, this);
            IReadOnlyList<GattCharacteristic> cached = m_cachedCharacteristics;
            if (cacheMode == BluetoothCacheMode.Cached && cached != null)
            {
                return new GattCharacteristicsResult(GattCommunicationStatus.Success, cached);
            }
            if (!m_device.EnsureLink())
            {
                return new GattCharacteristicsResult(GattCommunicationStatus.Unreachable, Array.Empty<GattCharacteristic>());
            }
            GattCharacteristic[] characteristics = m_service.Characteristics.Select(c => new GattCharacteristic(this, c)).ToArray();
            m_cachedCharacteristics = characteristics;
            return new GattCharacteristicsResult(GattCommunicationStatus.Success, characteristics);
        });
    }

    public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid)
    {
        return GetCharacteristicsForUuidAsync(characteristicUuid, BluetoothCacheMode.Cached);
    }

    public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid, BluetoothCacheMode cacheMode)
    {
        return AsyncOperation.Run(async () =>
        {
            GattCharacteristicsResult all = await GetCharacteristicsAsync(cacheMode);
            return new GattCharacteristicsResult(all.Status, all.Characteristics.Where(c => c.Uuid == characteristicUuid).ToArray());
        });
    }

    public void Dispose()
    {
        m_disposed = true;
    }
}

/// <summary>
/// A characteristic of a service. Reads, writes and the client configuration descriptor reach
/// the device through its link; ValueChanged carries what the device pushes while subscribed.
/// </summary>
public sealed class GattCharacteristic
{
    private readonly object m_lock = new object();
    private readonly GattDeviceService m_service;
    private readonly SimulatedCharacteristic m_characteristic;
    private TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> m_valueChanged;
    private byte[] m_cachedValue;

    internal GattCharacteristic(GattDeviceService service, SimulatedCharacteristic characteristic)
    {
        m_service = service;
        m_characteristic = characteristic;
    }

    public Guid Uuid => m_characteristic.Uuid;

    public string UserDescription => m_characteristic.Description;

    public GattCharacteristicProperties CharacteristicProperties => (GattCharacteristicProperties)m_characteristic.Properties;

    /// <summary>
    /// Raised on the device's thread for each value it pushes, once the descriptor has been
    /// written to subscribe.
    /// </summary>
    public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged
    {
        add
        {
            lock (m_lock)
            {
                if (m_valueChanged == null)
                {
                    m_characteristic.Notified += OnNotified;
                }
                m_valueChanged += value;
            }
        }
        remove
        {
            lock (m_lock)
            {
                m_valueChanged -= value;
                if (m_valueChanged == null)
                {
                    m_characteristic.Notified -= OnNotified;
                }
            }
        }
    }

    public IAsyncOperation<GattReadResult> ReadValueAsync()
    {
        return ReadValueAsync(BluetoothCacheMode.Cached);
    }

    /// <summary>
    /// Cached answers with the value last read or pushed, when there is one; otherwise the
    /// device is read.
    /// </summary>
    public IAsyncOperation<GattReadResult> ReadValueAsync(BluetoothCacheMode cacheMode)
    {
        return AsyncOperation.Run(() =>
        {
            byte[] cached = m_cachedValue;
            if (cacheMode == BluetoothCacheMode.Cached && cached != null)
            {
                return new GattReadResult(GattCommunicationStatus.Success, null, new ByteBuffer(cached));
            }
            if (!m_service.Device.EnsureLink())
            {
                return new GattReadResult(GattCommunicationStatus.Unreachable, null, null);
            }
            byte[] value = m_characteristic.Read();
            if (value == null)
            {
                // Every refused read reports ATT error 0x02 here, whatever the peripheral's
                // reason; Windows passes on the error code the device returned.
                return new GattReadResult(GattCommunicationStatus.ProtocolError, AttError.ReadNotPermitted, null);
            }
            m_cachedValue = value;
            return new GattReadResult(GattCommunicationStatus.Success, null, new ByteBuffer((byte[])value.Clone()));
        });
    }

    public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value, GattWriteOption writeOption)
    {
        // The buffer must be this stub's ByteBuffer, so any other IBuffer fails the cast, while
        // Windows accepts any buffer implementation.
        byte[] bytes = (byte[])ByteBuffer.BytesOf(value).Clone();
        return AsyncOperation.Run(() =>
        {
            if (!m_service.Device.EnsureLink())
            {
                return GattCommunicationStatus.Unreachable;
            }
            return m_characteristic.Write(bytes, writeOption == GattWriteOption.WriteWithoutResponse)
                ? GattCommunicationStatus.Success
                : GattCommunicationStatus.ProtocolError;
        });
    }

    /// <summary>
    /// Subscribes to notifications or indications, or with None ends the subscription; a kind
    /// the characteristic does not have is a protocol error.
    /// </summary>
    public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
    {
        return AsyncOperation.Run(() =>
        {
            if (!m_service.Device.EnsureLink())
            {
                return GattCommunicationStatus.Unreachable;
            }
            SimulatedBluetooth.CharacteristicProperties needed = clientCharacteristicConfigurationDescriptorValue switch
            {
                GattClientCharacteristicConfigurationDescriptorValue.Notify => SimulatedBluetooth.CharacteristicProperties.Notify,
                GattClientCharacteristicConfigurationDescriptorValue.Indicate => SimulatedBluetooth.CharacteristicProperties.Indicate,
                _ => 0,
            };
            if ((m_characteristic.Properties & needed) != needed)
            {
                return GattCommunicationStatus.ProtocolError;
            }
            return m_characteristic.Subscribe(needed != 0) ? GattCommunicationStatus.Success : GattCommunicationStatus.ProtocolError;
        });
    }

    private void OnNotified(SimulatedCharacteristic characteristic, byte[] value)
    {
        m_cachedValue = value;
        m_valueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer((byte[])value.Clone()), DateTimeOffset.Now));
    }
}
