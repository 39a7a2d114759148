using System;
using System.Collections.Generic;
using Ixsavio.Sdk.Core;

namespace Ixsavio.Sdk
{
    /// <summary>
    /// Scans for stethoscopes through the adapter the <see cref="Ble.Core.IBleAdapterFactory"/>
    /// chooses and keeps the list of devices found.
    /// </summary>
    public interface IIxsavioDeviceManager : IDisposable
    {
        event EventHandler<AdapterConnectionStateChangedEventArgs> AdapterConnectionStatusChanged;

        event EventHandler<DevicesChangedEventArgs> IxsavioDeviceUpdated;

        event EventHandler<DevicesChangedEventArgs> IxsavioDeviceRemoved;

        event EventHandler<DevicesChangedEventArgs> IxsavioDeviceAdded;

        IReadOnlyList<IIxsavioDevice> Devices { get; }

        void StartBleScan();

        void StopBleScan();
    }
}
