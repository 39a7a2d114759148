// Stand-in for the Vitals SDK's COM server (VitalsClass in AlbeVex): a managed Vitals over the
// devices its caller lists as plugged in. ScanDevices compares that list with the devices found
// before and raises OnDeviceArrival for each new one, OnDeviceRemoval for each one gone, then
// OnDeviceScanComplete. Failures are COMExceptions whose HResult is an ObdeLiaErrCode.
using System.Runtime.InteropServices;
using AlbeVex;

namespace VitalsSdk;

public sealed class SimulatedVitals : Vitals
{
    private readonly ICollection<string> m_pluggedIn;
    private readonly List<IDevice> m_found = new();
    private readonly object m_lock = new();
    private IDevice? m_connected;

    /// <summary>
    /// pluggedIn holds the ids of the devices present; the caller may change it between scans.
    /// </summary>
    public SimulatedVitals(ICollection<string> pluggedIn)
    {
        m_pluggedIn = pluggedIn;
    }

    public event _IVitalsEvents_OnDeviceArrivalEventHandler? OnDeviceArrival;
    public event _IVitalsEvents_OnDeviceRemovalEventHandler? OnDeviceRemoval;
    public event _IVitalsEvents_OnDeviceScanCompleteEventHandler? OnDeviceScanComplete;

    /// <summary>
    /// Connects to the first device found by a scan.
    /// </summary>
    public IDevice Connect(bool Synch)
    {
        lock (m_lock)
        {
            if (m_connected != null)
            {
                throw Failure(ObdeLiaErrCode.SDK_Connected);
            }
            if (m_found.Count == 0)
            {
                throw Failure(ObdeLiaErrCode.NoDevices);
            }
            m_connected = m_found[0];
            return m_connected;
        }
    }

    public IDevices GetDevices()
    {
        lock (m_lock)
        {
            return new DeviceList(m_found.ToArray());
        }
    }

    public void Disconnect()
    {
        lock (m_lock)
        {
            if (m_connected == null)
            {
                throw Failure(ObdeLiaErrCode.SDK_Disconnected);
            }
            m_connected = null;
        }
    }

    /// <summary>
    /// With Synch the events are raised before the call returns, otherwise on a pool thread.
    /// </summary>
    public void ScanDevices(bool Synch)
    {
        string[] pluggedIn = m_pluggedIn.ToArray();
        if (Synch)
        {
            Scan(pluggedIn);
        }
        else
        {
            Task.Run(() => Scan(pluggedIn));
        }
    }

    private void Scan(string[] pluggedIn)
    {
        var removed = new List<string>();
        var arrived = new List<string>();
        lock (m_lock)
        {
            foreach (IDevice device in m_found.Where(d => !pluggedIn.Contains(d.SourceId)).ToList())
            {
                m_found.Remove(device);
                removed.Add(device.SourceId);
                if (device == m_connected)
                {
                    m_connected = null;
                }
            }
            foreach (string id in pluggedIn.Where(id => m_found.All(d => d.SourceId != id)))
            {
                m_found.Add(new Device(id));
                arrived.Add(id);
            }
        }
        removed.ForEach(id => OnDeviceRemoval?.Invoke(id));
        arrived.ForEach(id => OnDeviceArrival?.Invoke(id));
        OnDeviceScanComplete?.Invoke();
    }

    private static COMException Failure(ObdeLiaErrCode code)
    {
        return new COMException(code.ToString(), (int)code);
    }

    private sealed class Device : IDevice
    {
        public Device(string sourceId)
        {
            SourceId = sourceId;
        }

        public string SourceId { get; }
    }

    private sealed class DeviceList : IDevices
    {
        private readonly IDevice[] m_devices;

        public DeviceList(IDevice[] devices)
        {
            m_devices = devices;
        }

        public int Count => m_devices.Length;

        public IDevice Item(int Index)
        {
            if (Index < 0 || Index >= m_devices.Length)
            {
                throw Failure(ObdeLiaErrCode.InvalidParam);
            }
            return m_devices[Index];
        }
    }
}
