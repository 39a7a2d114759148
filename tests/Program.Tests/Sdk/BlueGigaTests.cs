/*
 * Runs the BlueGiga dongle path end to end on the shared simulated radio. The first test scans
 * through the manager with the dongle present, connects, reads the signal level, then pulls the
 * dongle and expects both an adapter-lost event and a device disconnect. The second uses the
 * BlueGiga adapter directly and removes the stethoscope before connecting, expecting BGAPI errors
 * from both connect and service lookup. Both tests add the peripheral and the dongle first and
 * remove both in finally, so other tests in the collection see neither.
 */
using Ixsavio.Sdk;
using Ixsavio.Sdk.Ble.BlueGiga;
using Ixsavio.Sdk.Ble.Core;
using IxsavioDevices.BLE.BGAPI;
using SimulatedBluetooth;
using Xunit;

namespace Program.Tests.Sdk;

[Collection(SimulatedRadioCollection.Name)]
public class BlueGigaTests
{
    [Fact]
    public async Task DonglePluggedIn_ScanConnectsThroughItAndReportsSignalLevelAndItsLoss()
    {
        using var stethoscope = new SimulatedStethoscope(StethoscopeModel.Core, 0x00A1B2C3D4E9);
        // The simulated RSSI of -55 is the value SignalLevelChanged must report once the device is
        // connected.
        stethoscope.Peripheral.Rssi = -55;
        SimulatedRadio.Default.Add(stethoscope.Peripheral);
        SimulatedRadio.Default.DonglePresent = true;
        try
        {
            using var manager = new IxsavioDeviceManager();
            var added = new TaskCompletionSource<IIxsavioDevice>();
            manager.IxsavioDeviceAdded += (_, e) => added.TrySetResult(e.IxsavioDevice);
            var adapterLost = new TaskCompletionSource<bool>();
            manager.AdapterConnectionStatusChanged += (_, e) => adapterLost.TrySetResult(e.IsConnected);

            manager.StartBleScan();
            var device = await added.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(BleAdapterType.BLED112, manager.ActiveAdapter.AdapterType);
            // Through the dongle the device id is the address as colon-separated hex pairs, so
            // 0x00A1B2C3D4E9 reads as 00:A1:B2:C3:D4:E9. The native adapter gives bare hex
            // instead.
            Assert.Equal("00:A1:B2:C3:D4:E9", device.Id);

            var signal = new TaskCompletionSource<sbyte>();
            device.SignalLevelChanged += (_, e) => signal.TrySetResult(e.SignalLevel);
            var disconnected = new TaskCompletionSource();
            device.Disconnected += (_, _) => disconnected.TrySetResult();
            await device.ConnectAsync();
            Assert.True(device.SignalLevelSupported);
            Assert.Equal(-55, await signal.Task.WaitAsync(TimeSpan.FromSeconds(5)));

            SimulatedRadio.Default.DonglePresent = false;
            // Pulling the dongle must raise AdapterConnectionStatusChanged with IsConnected false.
            // The connected device must then raise Disconnected, and the peripheral must lose its
            // link.
            Assert.False(await adapterLost.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.False(stethoscope.Peripheral.IsConnected);
        }
        finally
        {
            SimulatedRadio.Default.DonglePresent = false;
            SimulatedRadio.Default.Remove(stethoscope.Peripheral);
        }
    }

    [Fact]
    public async Task StethoscopeGoneBeforeConnecting_ServiceLookupEndsInTheBgapiError()
    {
        using var stethoscope = new SimulatedStethoscope(StethoscopeModel.Core2, 0x00A1B2C3D4EB);
        SimulatedRadio.Default.Add(stethoscope.Peripheral);
        SimulatedRadio.Default.DonglePresent = true;
        try
        {
            using var adapter = new BlueGigaBleAdapter();
            var added = new TaskCompletionSource<string>();
            adapter.Added += (_, e) => added.TrySetResult(e.DeviceAdvertisement.Id);
            adapter.Start();
            // The id comes from the first advertisement the adapter reports, so the device object
            // is created while the stethoscope is still on the radio.
            using var device = await adapter.CreateBleDeviceAsync(await added.Task.WaitAsync(TimeSpan.FromSeconds(5)));

            SimulatedRadio.Default.Remove(stethoscope.Peripheral);
            // The peripheral left the radio after the device object was made, so connecting must
            // fail with BGAPIException.
            await Assert.ThrowsAsync<BGAPIException>(() => device.ConnectAsync(false));

            // The service lookup must also end in BGAPIException. The WaitAsync bounds a lookup
            // that never ends: its TimeoutException is not the expected type and so fails the
            // assertion.
            await Assert.ThrowsAsync<BGAPIException>(() => device.GetGattServiceAsync(BluetoothGattServiceUuids.BatteryServiceUuid).WaitAsync(TimeSpan.FromSeconds(5)));
        }
        finally
        {
            SimulatedRadio.Default.DonglePresent = false;
            SimulatedRadio.Default.Remove(stethoscope.Peripheral);
        }
    }
}
