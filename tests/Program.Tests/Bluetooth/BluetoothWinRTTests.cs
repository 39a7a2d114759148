/*
 * Exercises the BluetoothWinRT watcher, pairing and battery-reading helpers against peripherals
 * placed on the shared default simulated radio. Tests add peripherals with their own addresses and
 * remove them in finally, so a failed assertion still leaves the radio clean. They wait on the
 * helpers' events with SpinWait.SpinUntil or a TaskCompletionSource, since results arrive on other
 * threads. Because other test classes may list their own devices, Mine narrows the watcher's list
 * to this class's addresses, and lists filled by handlers are read under their own lock.
 */
using System.Drawing;
using System.Drawing.Imaging;
using BluetoothWinRT;
using SimulatedBluetooth;
using Windows.Devices.Enumeration;
using Xunit;

namespace Program.Tests.Bluetooth;

/// <summary>
/// 006's watching, pairing and battery reading over simulated peripherals on the default
/// simulated radio. Every test class that puts peripherals on that radio joins this collection,
/// so none run at once.
/// </summary>
[Collection("SimulatedRadio")]
public class BluetoothWinRTTests
{
    /// <summary>
    /// These are the Bluetooth SIG's standard Battery Service (0x180F) and Battery Level (0x2A19)
    /// UUIDs in the base UUID form.
    /// </summary>
    static readonly Guid BatteryService = new Guid("0000180f-0000-1000-8000-00805f9b34fb");
    static readonly Guid BatteryLevel = new Guid("00002a19-0000-1000-8000-00805f9b34fb");

    [Fact]
    public void WatcherListsDevicesAsTheyAreAddedUpdatedAndRemoved()
    {
        // One peripheral is paired and carries a 24×16 PNG glyph and is on the radio before the
        // watcher starts. The other arrives after the watcher starts, so both paths into the list
        // are covered.
        SimulatedPeripheral paired = new SimulatedPeripheral(0xB10000000001, "Paired one") { Glyph = Png(24, 16) };
        paired.Pair();
        SimulatedPeripheral other = new SimulatedPeripheral(0xB10000000002, "Other one");
        DeviceWatcherHelper helper = new DeviceWatcherHelper();
        SimulatedRadio.Default.Add(paired);
        try
        {
            helper.StartWatcher();
            SimulatedRadio.Default.Add(other);
            // SpinUntil returns false after 5000 ms, which the Assert.True turns into a failure.
            Assert.True(SpinWait.SpinUntil(() => Mine(helper).Count == 2, 5000));
            Assert.Contains(Mine(helper), d => d.id == paired.Id && d.name == "Paired one" && d.isPaired);
            Assert.Contains(Mine(helper), d => d.id == other.Id && d.name == "Other one" && !d.isPaired);
            // The glyph comes back as a base64 thumbnail of the same image.
            Assert.True(SpinWait.SpinUntil(() => Mine(helper).Any(d => d.id == paired.Id && d.base64String.Length > 0), 5000));
            // The base64 thumbnail is decoded back into an image to check that it kept the glyph's
            // size.
            using (Image thumbnail = Image.FromStream(new MemoryStream(Convert.FromBase64String(Mine(helper).Single(d => d.id == paired.Id).base64String))))
            {
                Assert.Equal(new Size(24, 16), thumbnail.Size);
            }

            // Renaming a peripheral that is already listed must come through as an update of its
            // entry.
            other.Name = "Renamed";
            Assert.True(SpinWait.SpinUntil(() => Mine(helper).Any(d => d.name == "Renamed"), 5000));
            SimulatedRadio.Default.Remove(paired);
            Assert.True(SpinWait.SpinUntil(() => Mine(helper).Count == 1, 5000));

            helper.StopWatcher();
            // The watcher stops asynchronously, so its status is polled.
            Assert.True(SpinWait.SpinUntil(() => helper.DeviceWatcher.Status == DeviceWatcherStatus.Stopped, 5000));
        }
        finally
        {
            SimulatedRadio.Default.Remove(paired);
            SimulatedRadio.Default.Remove(other);
        }
    }

    [Fact]
    public void PairsByConfirmingAndWithAPinThenUnpairs()
    {
        // One peripheral accepts a plain confirmation and the other requires PIN "0815". The
        // ProvidePinEvent handler below answers with that PIN.
        SimulatedPeripheral confirm = new SimulatedPeripheral(0xB20000000001, "Confirm") { PairingKind = SimulatedPairingKind.ConfirmOnly };
        SimulatedPeripheral pin = new SimulatedPeripheral(0xB20000000002, "Pin") { PairingKind = SimulatedPairingKind.ProvidePin, Pin = "0815" };
        DeviceWatcherHelper helper = new DeviceWatcherHelper();
        List<string> results = new List<string>();
        helper.m_deviceCustomPair.ReportPairingResultEvent += (paired, wasPairing, name, id, status) =>
        {
            lock (results)
            {
                // A result line reads "name wasPairing paired status", for example "Pin True True
                // Paired".
                results.Add($"{name} {wasPairing} {paired} {status}");
            }
        };
        helper.m_deviceCustomPair.ProvidePinEvent += id => helper.m_deviceCustomPair.ProvidePin(id, "0815");
        SimulatedRadio.Default.Add(confirm);
        SimulatedRadio.Default.Add(pin);
        try
        {
            helper.StartWatcher();
            Assert.True(SpinWait.SpinUntil(() => Mine(helper).Count == 2, 5000));

            helper.Pair(confirm.Id);
            helper.Pair(pin.Id);
            // Results are checked with Contains because the two pairings may finish in either
            // order.
            Assert.True(SpinWait.SpinUntil(() => Count(results) == 2, 5000));
            Assert.Contains("Confirm True True Paired", results);
            Assert.Contains("Pin True True Paired", results);
            Assert.True(confirm.IsPaired && pin.IsPaired);
            Assert.True(SpinWait.SpinUntil(() => Mine(helper).All(d => d.isPaired), 5000));

            helper.Unpair(pin.Id);
            Assert.True(SpinWait.SpinUntil(() => Count(results) == 3, 5000));
            // An unpair reports wasPairing and paired both False.
            Assert.Contains("Pin False False Unpaired", results);
            Assert.False(pin.IsPaired);
            helper.StopWatcher();
        }
        finally
        {
            SimulatedRadio.Default.Remove(confirm);
            SimulatedRadio.Default.Remove(pin);
        }
    }

    [Fact]
    public void PairWithAnUnknownIdIsLoggedWithoutAResult()
    {
        DeviceWatcherHelper helper = new DeviceWatcherHelper();
        List<string> log = new List<string>();
        bool reported = false;
        helper.m_deviceCustomPair.LogMessageEvent += message => { lock (log) { log.Add(message); } };
        helper.m_deviceCustomPair.ReportPairingResultEvent += (paired, wasPairing, name, id, status) => reported = true;

        // No peripheral on the radio has this id.
        helper.Pair("BluetoothLE#BluetoothLE001a7dda7113-b2000000ffff");

        Assert.True(SpinWait.SpinUntil(() => Count(log) == 1, 5000));
        Assert.StartsWith("Exception while pairing", log[0]);
        // By the time the single log line has appeared, no result may have been reported.
        Assert.False(reported);
    }

    [Fact]
    public void ReadBatteryLevelReportsTheLevelTheDeviceHolds()
    {
        SimulatedPeripheral device = new SimulatedPeripheral(0xB30000000001, "Battery");
        device.AddService(BatteryService).AddCharacteristic(BatteryLevel, CharacteristicProperties.Read, new byte[] { 42 });
        DeviceBatteryHandler handler = new DeviceBatteryHandler();
        TaskCompletionSource<string> reported = new TaskCompletionSource<string>();
        // Whichever event fires first settles the task, and TrySetResult ignores any later one.
        handler.BatteryUpdateEvent += (id, level) => reported.TrySetResult($"{id} {level}");
        handler.BatteryUpdateFailedEvent += message => reported.TrySetResult(message);
        SimulatedRadio.Default.Add(device);
        try
        {
            handler.ReadBatteryLevel(device.Id);
            Assert.True(reported.Task.Wait(5000));
            Assert.Equal($"{device.Id} 42", reported.Task.Result);
        }
        finally
        {
            SimulatedRadio.Default.Remove(device);
        }
    }

    [Fact]
    public void ReadBatteryLevelOfADeviceOutOfReachReportsAFailure()
    {
        // The peripheral cannot be connected, so the read fails before any service lookup.
        SimulatedPeripheral device = new SimulatedPeripheral(0xB30000000002, "Unreachable") { IsConnectable = false };
        device.AddService(BatteryService).AddCharacteristic(BatteryLevel, CharacteristicProperties.Read, new byte[] { 42 });
        Assert.StartsWith("ERROR: Failed to connect", ReadBatteryFailure(device));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ReadBatteryLevelOfADeviceWithoutABatteryLevelReportsAFailure(bool batteryService)
    {
        SimulatedPeripheral device = new SimulatedPeripheral(0xB30000000003, "No level");
        if (batteryService)
        {
            device.AddService(BatteryService);
        }
        // Both a missing service and a service without the level characteristic give a failure
        // starting "ERROR: No ".
        Assert.StartsWith("ERROR: No ", ReadBatteryFailure(device));
    }

    /// <summary>
    /// Puts the device on the radio, reads its battery level and returns the failure reported.
    /// </summary>
    static string ReadBatteryFailure(SimulatedPeripheral device)
    {
        DeviceBatteryHandler handler = new DeviceBatteryHandler();
        TaskCompletionSource<string> failed = new TaskCompletionSource<string>();
        // A reported level faults the task, so reading Result throws and fails the test.
        handler.BatteryUpdateEvent += (id, level) => failed.TrySetException(new Exception("a level was reported"));
        handler.BatteryUpdateFailedEvent += message => failed.TrySetResult(message);
        SimulatedRadio.Default.Add(device);
        try
        {
            handler.ReadBatteryLevel(device.Id);
            Assert.True(failed.Task.Wait(5000));
            return failed.Task.Result;
        }
        finally
        {
            SimulatedRadio.Default.Remove(device);
        }
    }

    /// <summary>
    /// The listed devices this class put on the radio; tests of other parts may add their own.
    /// </summary>
    static List<BluetoothInfo> Mine(DeviceWatcherHelper helper)
    {
        // Watcher ids end with the peripherals' addresses in lowercase hex. "-b2" matches any
        // address starting 0xB2, as in the pairing test.
        return helper.GetDeviceList().Where(d => d.id.EndsWith("-b10000000001") || d.id.EndsWith("-b10000000002") || d.id.Contains("-b2")).ToList();
    }

    static byte[] Png(int width, int height)
    {
        using Bitmap bitmap = new Bitmap(width, height);
        using MemoryStream stream = new MemoryStream();
        // This renders a blank bitmap of the given size as PNG bytes to use as a glyph.
        bitmap.Save(stream, ImageFormat.Png);
        return stream.ToArray();
    }

    static int Count(List<string> list)
    {
        // This takes the same lock the event handlers hold while adding.
        lock (list)
        {
            return list.Count;
        }
    }
}
