// Example for 006: watch and list the Bluetooth devices in range, pair two of them (by
// confirming and with a PIN), read a battery level, then unpair. The devices are simulated
// peripherals put on the simulated radio here, each with a PNG glyph drawn here.
using System.Drawing;
using System.Drawing.Imaging;
using BluetoothWinRT;
using SimulatedBluetooth;

static class BluetoothExample
{
    /// <summary>
    /// Set as the cuff's PIN and given back when ProvidePinEvent fires, so the cuff pairs only
    /// while the two match.
    /// </summary>
    const string Pin = "2468";

    public static int Run(string[] args)
    {
        // The three addresses differ only in the last byte. The oximeter only needs a
        // confirmation, while the cuff below asks for a PIN.
        SimulatedPeripheral oximeter = new SimulatedPeripheral(0x0CA11B0A0001, "Oximeter") { PairingKind = SimulatedPairingKind.ConfirmOnly, Glyph = Glyph(Color.Crimson) };
        SimulatedPeripheral cuff = new SimulatedPeripheral(0x0CA11B0A0002, "BP Cuff") { PairingKind = SimulatedPairingKind.ProvidePin, Pin = Pin, Glyph = Glyph(Color.SteelBlue) };
        // Has no pairing kind and is never paired. It is the only peripheral given the battery
        // service, so it is the only one whose battery read can succeed.
        SimulatedPeripheral thermometer = new SimulatedPeripheral(0x0CA11B0A0003, "Thermometer") { Glyph = Glyph(Color.SeaGreen) };
        // The SIG battery service (0x180F) with its battery level characteristic (0x2A19).
        thermometer.AddService(new Guid("0000180f-0000-1000-8000-00805f9b34fb"))
            .AddCharacteristic(new Guid("00002a19-0000-1000-8000-00805f9b34fb"), CharacteristicProperties.Read | CharacteristicProperties.Notify, new byte[] { 76 });
        // The peripherals are added to the radio before the watcher starts, so the first scan can
        // see all three.
        foreach (SimulatedPeripheral peripheral in new[] { oximeter, cuff, thermometer })
        {
            SimulatedRadio.Default.Add(peripheral);
        }

        DeviceWatcherHelper watcher = new DeviceWatcherHelper();
        watcher.LogMessageEvent += message => Console.WriteLine("  log: " + FirstLine(message));
        watcher.m_deviceCustomPair.LogMessageEvent += message => Console.WriteLine("  pair log: " + FirstLine(message));

        Console.WriteLine("Watch and list");
        watcher.StartWatcher();
        // Waits until three devices have a thumbnail, meaning their Glyph arrived as base64.
        // WaitUntil gives up after 5 s without failing, so the list printed next may be shorter.
        WaitUntil(() => watcher.GetDeviceList().Count(d => d.base64String.Length > 0) >= 3);
        PrintList(watcher);

        Console.WriteLine("Pair by confirming and with a PIN");
        ManualResetEventSlim reported = new ManualResetEventSlim();
        // Subscribed before any Pair call so that the first result cannot be missed. Each report
        // sets `reported`, which also serves the unpair loop further down.
        watcher.m_deviceCustomPair.ReportPairingResultEvent += (paired, wasPairing, name, id, status) =>
        {
            Console.WriteLine($"  result: {(wasPairing ? "pair" : "unpair")} {name}: paired={paired} status={status}");
            reported.Set();
        };
        watcher.m_deviceCustomPair.ProvidePinEvent += id =>
        {
            Console.WriteLine($"  PIN asked for {id}; giving {Pin}");
            watcher.m_deviceCustomPair.ProvidePin(id, Pin);
        };
        foreach (SimulatedPeripheral peripheral in new[] { oximeter, cuff })
        {
            // Reset before each Pair so that Wait blocks for this device's result. If there is no
            // result within 5 s, Wait returns false, which is ignored.
            reported.Reset();
            watcher.Pair(peripheral.Id);
            reported.Wait(TimeSpan.FromSeconds(5));
        }
        Console.WriteLine("  pair with an id no device has:");
        // No result is awaited here; the next wait only counts the two paired devices.
        watcher.Pair("BluetoothLE#BluetoothLE001a7dda7113-000000000000");
        WaitUntil(() => watcher.GetDeviceList().Count(d => d.isPaired) >= 2);
        PrintList(watcher);

        Console.WriteLine("Battery levels");
        DeviceBatteryHandler battery = new DeviceBatteryHandler();
        ManualResetEventSlim read = new ManualResetEventSlim();
        // Success and failure both set `read`, so one Wait covers either outcome.
        battery.BatteryUpdateEvent += (id, level) => { Console.WriteLine($"  battery of {id}: {level}%"); read.Set(); };
        battery.BatteryUpdateFailedEvent += message => { Console.WriteLine("  battery failed: " + message); read.Set(); };
        // The cuff has no battery service, so its read shows the failure event or the "no battery
        // event" line.
        foreach (SimulatedPeripheral peripheral in new[] { thermometer, cuff })
        {
            read.Reset();
            Console.WriteLine($"  reading {peripheral.Name}");
            battery.ReadBatteryLevel(peripheral.Id);
            if (!read.Wait(TimeSpan.FromSeconds(2)))
            {
                Console.WriteLine($"  no battery event for {peripheral.Name}");
            }
        }

        Console.WriteLine("Unpair");
        foreach (SimulatedPeripheral peripheral in new[] { oximeter, cuff })
        {
            reported.Reset();
            watcher.Unpair(peripheral.Id);
            reported.Wait(TimeSpan.FromSeconds(5));
        }
        // Waits for both unpair results to show up in the list, for at most 5 s.
        WaitUntil(() => !watcher.GetDeviceList().Any(d => d.isPaired));
        PrintList(watcher);

        Console.WriteLine("The thermometer leaves");
        SimulatedRadio.Default.Remove(thermometer);
        // The count drops below 3 once the watcher notices that the thermometer was removed from
        // the radio.
        WaitUntil(() => watcher.GetDeviceList().Count < 3);
        PrintList(watcher);
        read.Reset();
        Console.WriteLine("  reading Thermometer, out of range");
        // Same read as before, now for a device that is gone, so the failure event or the timeout
        // line is expected.
        battery.ReadBatteryLevel(thermometer.Id);
        read.Wait(TimeSpan.FromSeconds(2));
        // The watcher stays running for the whole run so that the list reflects pairing and
        // removal; it is stopped only here.
        watcher.StopWatcher();
        return 0;
    }

    static void PrintList(DeviceWatcherHelper watcher)
    {
        foreach (BluetoothInfo device in watcher.GetDeviceList())
        {
            Console.WriteLine($"  {device.id}  {device.name,-12} paired={device.isPaired} thumbnail={device.base64String.Length} chars");
        }
    }

    /// <summary>A 32x32 PNG: a disc of the given colour.</summary>
    static byte[] Glyph(Color color)
    {
        using Bitmap bitmap = new Bitmap(32, 32);
        // The disc fills 28 of the 32 pixels and leaves a 2-pixel margin; the graphics object is
        // disposed before the bitmap is saved.
        using (Graphics graphics = Graphics.FromImage(bitmap))
        using (SolidBrush brush = new SolidBrush(color))
        {
            graphics.FillEllipse(brush, 2, 2, 28, 28);
        }
        using MemoryStream stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Png);
        // Returns the PNG bytes that become each peripheral's Glyph.
        return stream.ToArray();
    }

    static string FirstLine(string message)
    {
        // TrimEnd removes the \r left behind when the message uses \r\n line endings.
        return message.Split('\n')[0].TrimEnd();
    }

    static void WaitUntil(Func<bool> condition)
    {
        // SpinUntil's result is dropped: after a timeout the example goes on anyway.
        SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(5));
    }
}
