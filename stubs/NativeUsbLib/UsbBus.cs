// Stand-in for NativeUsbLib: the machine's USB bus, on which the only device is the simulated
// radio's BlueGiga BLED112 dongle while it is plugged in.
using SimulatedBluetooth;

namespace NativeUsbLib;

public class UsbDevice
{
    internal UsbDevice(ushort vendorId, ushort productId)
    {
        VendorId = vendorId;
        ProductId = productId;
    }

    public ushort VendorId { get; }

    public ushort ProductId { get; }
}

/// <summary>
/// The devices on the bus as of the last Refresh.
/// </summary>
public class UsbBus
{
    /// <summary>
    /// USB vendor and product id of the BLED112 dongle.
    /// </summary>
    private const ushort BlueGigaVendorId = 0x2458;
    private const ushort BlueGigaProductId = 0x0001;

    private IReadOnlyList<UsbDevice> m_devices = Array.Empty<UsbDevice>();

    public UsbBus()
    {
        Refresh();
    }

    /// <summary>
    /// Enumerates the bus again.
    /// </summary>
    public void Refresh()
    {
        m_devices = SimulatedRadio.Default.DonglePresent
            ? new[] { new UsbDevice(BlueGigaVendorId, BlueGigaProductId) }
            : Array.Empty<UsbDevice>();
    }

    public IReadOnlyList<UsbDevice> GetDeviceByVidPid(ushort vendorId, ushort productId)
    {
        return m_devices.Where(d => d.VendorId == vendorId && d.ProductId == productId).ToArray();
    }
}
