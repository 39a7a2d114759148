using System;
using System.Threading.Tasks;
using Ixsavio.Sdk.Core;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// A Bluetooth LE adapter: scans for advertising devices and creates device objects by id.
    /// </summary>
    public interface IBleAdapter : IDisposable
    {
        BleAdapterStatus Status { get; }

        BleAdapterType AdapterType { get; }

        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        event EventHandler<BleDeviceAddedEventArgs> Updated;

        event EventHandler<BleDeviceAddedEventArgs> Removed;

        event EventHandler<BleDeviceAddedEventArgs> Added;

        event EventHandler<EventArgs> EnumerationCompleted;

        event EventHandler<EventArgs> Stopped;

        void Start();

        void Stop();

        /// <summary>
        /// Creates the device with this id; with checkEnumerated the id must have been seen by the
        /// scan.
        /// </summary>
        Task<IBleDevice> CreateBleDeviceAsync(string deviceId, bool checkEnumerated = true);
    }
}
