/*
 * Tests how the device manager scans with the native adapter and keeps its device list. A
 * stethoscope in range is added once and stays the same object across a second scan. The list can
 * be enumerated while it grows, and it can be read from another thread while an update event is
 * being handled. Switching the host radio off and on, or lowering its version, reaches
 * AdapterConnectionStatusChanged. Peripherals and radio settings are put back in finally blocks,
 * because the whole collection shares SimulatedRadio.Default.
 */
using System.Threading.Channels;
using Ixsavio.Sdk;
using Ixsavio.Sdk.Ble.Core;
using SimulatedBluetooth;
using Xunit;

namespace Program.Tests.Sdk;

[Collection(SimulatedRadioCollection.Name)]
public class DeviceManagerTests
{
    [Fact]
    public async Task StartBleScan_NativeAdapter_AddsTheStethoscopeInRange()
    {
        // A bare peripheral that advertises the name, with no stethoscope services, is enough for
        // the scan to add it as a Core.
        var peripheral = new SimulatedPeripheral(0x00A1B2C3D4E5, "Ixsavio Core");
        SimulatedRadio.Default.Add(peripheral);
        try
        {
            using var manager = new IxsavioDeviceManager();
            var added = new TaskCompletionSource<IIxsavioDevice>();
            manager.IxsavioDeviceAdded += (_, e) => added.TrySetResult(e.IxsavioDevice);

            manager.StartBleScan();

            var device = await added.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(BleAdapterType.Native, manager.ActiveAdapter.AdapterType);
            Assert.Equal(IxsavioDeviceType.Core, device.DeviceType);
            Assert.Equal("Ixsavio Core", device.Name);
            // With the native adapter the id is the address in bare hex, with no separators.
            Assert.Equal("00A1B2C3D4E5", device.Id);
            Assert.Same(device, Assert.Single(manager.Devices));

            manager.StopBleScan();
            // Stopping the scan must stop both the manager and its active adapter.
            Assert.Equal(IxsavioDeviceManagerState.Stopped, manager.State);
            Assert.Equal(BleAdapterStatus.Stopped, manager.ActiveAdapter.Status);
        }
        finally
        {
            SimulatedRadio.Default.Remove(peripheral);
        }
    }

    [Fact]
    public async Task Devices_AnEnumerationStartedBeforeADeviceIsAddedGoesOn()
    {
        var first = new SimulatedPeripheral(0x00A1B2C3D4F0, "Ixsavio Core");
        var second = new SimulatedPeripheral(0x00A1B2C3D4F1, "Ixsavio Core");
        SimulatedRadio.Default.Add(first);
        try
        {
            using var manager = new IxsavioDeviceManager();
            // An unbounded channel keeps every add event in order, whereas a TaskCompletionSource
            // keeps only the first.
            var added = Channel.CreateUnbounded<IIxsavioDevice>();
            manager.IxsavioDeviceAdded += (_, e) => added.Writer.TryWrite(e.IxsavioDevice);
            manager.StartBleScan();
            await added.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5));

            // The enumerator is taken and advanced once while only the first device is in the
            // list.
            using var devices = manager.Devices.GetEnumerator();
            Assert.True(devices.MoveNext());
            SimulatedRadio.Default.Add(second);
            await added.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5));

            // The enumerator that started with one device ends after it rather than throwing for
            // the changed list, while a fresh read of Devices holds both.
            Assert.False(devices.MoveNext());
            Assert.Equal(2, manager.Devices.Count);
            manager.StopBleScan();
        }
        finally
        {
            SimulatedRadio.Default.Remove(first);
            SimulatedRadio.Default.Remove(second);
        }
    }

    [Fact]
    public async Task StartBleScan_StartedAgain_ListsTheStethoscopeOnce()
    {
        var peripheral = new SimulatedPeripheral(0x00A1B2C3D4F7, "Ixsavio Core");
        SimulatedRadio.Default.Add(peripheral);
        try
        {
            using var manager = new IxsavioDeviceManager();
            var added = Channel.CreateUnbounded<IIxsavioDevice>();
            manager.IxsavioDeviceAdded += (_, e) => added.Writer.TryWrite(e.IxsavioDevice);
            manager.StartBleScan();
            var first = await added.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5));
            manager.StopBleScan();

            manager.StartBleScan();
            var again = await added.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5));
            manager.StopBleScan();

            // The second scan raises IxsavioDeviceAdded again for the stethoscope, but with the
            // object the manager already holds, and the list still has one entry.
            Assert.Same(first, again);
            Assert.Same(first, Assert.Single(manager.Devices));
        }
        finally
        {
            SimulatedRadio.Default.Remove(peripheral);
        }
    }

    // A subscriber that hands the update to another thread which reads Devices, and waits for it.
    [Fact]
    public async Task IxsavioDeviceUpdated_AnotherThreadCanReadDevicesMeanwhile()
    {
        var peripheral = new SimulatedPeripheral(0x00A1B2C3D4F2, "Ixsavio Core");
        SimulatedRadio.Default.Add(peripheral);
        try
        {
            using var manager = new IxsavioDeviceManager();
            var added = new TaskCompletionSource();
            manager.IxsavioDeviceAdded += (_, _) => added.TrySetResult();
            var read = new TaskCompletionSource<bool>();
            // The handler blocks up to two seconds waiting for another thread to read Devices. The
            // result is false if that read cannot finish while the event is being raised.
            manager.IxsavioDeviceUpdated += (_, _) => read.TrySetResult(Task.Run(() => manager.Devices.Count).Wait(TimeSpan.FromSeconds(2)));
            manager.StartBleScan();
            await added.Task.WaitAsync(TimeSpan.FromSeconds(5));

            // Changing the RSSI of a peripheral that is already known is what raises
            // IxsavioDeviceUpdated here.
            peripheral.Rssi = -50;

            Assert.True(await read.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            manager.StopBleScan();
        }
        finally
        {
            SimulatedRadio.Default.Remove(peripheral);
        }
    }

    // The native adapter learns of the host's radio through the Windows Bluetooth API: none while
    // it is off, and one before Bluetooth 4.0 counts as none.
    [Fact]
    public async Task HostAdapterSwitchedOffAndOn_NativeAdapterReportsItsState()
    {
        using var manager = new IxsavioDeviceManager();
        var states = Channel.CreateUnbounded<bool>();
        manager.AdapterConnectionStatusChanged += (_, e) => states.Writer.TryWrite(e.IsConnected);
        manager.StartBleScan();
        Assert.Equal(BleAdapterType.Native, manager.ActiveAdapter.AdapterType);
        try
        {
            SimulatedRadio.Default.IsOn = false;
            // Each change of the radio is matched against the next status event read: off must
            // give false, and on must give true.
            Assert.False(await states.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5)));
            SimulatedRadio.Default.IsOn = true;
            Assert.True(await states.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5)));
            // LMP version 5 is below Bluetooth 4.0, so the radio counts as gone again and the next
            // event must be false.
            SimulatedRadio.Default.LmpVersion = 5;
            Assert.False(await states.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5)));
        }
        finally
        {
            SimulatedRadio.Default.IsOn = true;
            // LMP 9, a Bluetooth 5.0 radio, is the version the other tests run with.
            SimulatedRadio.Default.LmpVersion = 9;
        }
    }
}
