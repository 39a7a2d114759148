/*
 * Checks how the adapter factory finds and chooses adapters on the shared simulated radio. A
 * running scan raises AdapterAdded and AdapterRemoved, each with type BLED112, as the dongle is
 * plugged in and pulled out. With a fixed OS version, creation picks between the native adapter
 * and the dongle. Each test sets DonglePresent back to false in a finally block, so later tests in
 * the collection start with no dongle.
 */
using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Ble.Core.OS;
using SimulatedBluetooth;
using Xunit;

namespace Program.Tests.Sdk;

[Collection(SimulatedRadioCollection.Name)]
public class BleAdapterFactoryTests
{
    /// <summary>
    /// Stub that gives the factory a fixed OS version, so a test can make it see Windows7 whatever
    /// machine it runs on.
    /// </summary>
    private sealed class FixedOsVersion(OsVersion version) : IOsVersionInfo
    {
        public OsVersion GetOsVersion() => version;
    }

    [Fact]
    public async Task StartScanning_ReportsTheDongleBeingPluggedInAndOut()
    {
        var factory = new BleAdapterFactory();
        var added = new TaskCompletionSource<BleAdapterType>();
        var removed = new TaskCompletionSource<BleAdapterType>();
        // TrySetResult rather than SetResult, so a second raise of either event is ignored and
        // only the first adapter type is kept.
        factory.AdapterAdded += (_, e) => added.TrySetResult(e.AdapterType);
        factory.AdapterRemoved += (_, e) => removed.TrySetResult(e.AdapterType);
        try
        {
            factory.StartScanning();
            SimulatedRadio.Default.DonglePresent = true;
            // The five-second WaitAsync makes a missing event fail the test with a timeout instead
            // of hanging it.
            Assert.Equal(BleAdapterType.BLED112, await added.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            SimulatedRadio.Default.DonglePresent = false;
            Assert.Equal(BleAdapterType.BLED112, await removed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }
        finally
        {
            factory.StopScanning();
            SimulatedRadio.Default.DonglePresent = false;
        }
    }

    // Off Windows the OS version is the kernel's: a 6.1 kernel reads as Windows 7, which on
    // Windows would need the dongle. Here the native adapter is taken, and the dongle when it is in.
    [Fact]
    public void CreateBleAdapter_OffWindows_TakesTheNativeAdapterWhateverTheKernelReports()
    {
        // The real Usb class is passed, so the only thing fixed here is the OS version.
        var factory = new BleAdapterFactory(new FixedOsVersion(OsVersion.Windows7), new Usb());
        using (var native = factory.CreateBleAdapter())
        {
            Assert.Equal(BleAdapterType.Native, native.AdapterType);
        }

        SimulatedRadio.Default.DonglePresent = true;
        try
        {
            using var adapter = factory.CreateBleAdapter();
            Assert.Equal(BleAdapterType.BLED112, adapter.AdapterType);
        }
        finally
        {
            SimulatedRadio.Default.DonglePresent = false;
        }
    }
}
