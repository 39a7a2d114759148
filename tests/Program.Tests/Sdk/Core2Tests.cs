/*
 * Tests one Core2 stethoscope through the device manager: pairing and connecting by id, reading
 * firmware and battery while streaming, and switching noise cancelling on and off. xUnit builds a
 * new instance for each test. Each test therefore gets its own simulated stethoscope and manager,
 * with the stethoscope added to the shared radio in the constructor. Dispose disposes the manager
 * first, then removes the stethoscope from the radio and disposes it.
 */
using Ixsavio.Sdk;
using Ixsavio.Sdk.Features;
using SimulatedBluetooth;
using Xunit;

namespace Program.Tests.Sdk;

[Collection(SimulatedRadioCollection.Name)]
public sealed class Core2Tests : IDisposable
{
    /// <summary>
    /// The stethoscope's address below, written as bare hex, the form CreateIxsavioDevice is given
    /// here.
    /// </summary>
    private const string Id = "00A1B2C3D4E8";
    private readonly SimulatedStethoscope m_stethoscope = new SimulatedStethoscope(StethoscopeModel.Core2, 0x00A1B2C3D4E8);
    private readonly IxsavioDeviceManager m_manager = new IxsavioDeviceManager();

    public Core2Tests()
    {
        SimulatedRadio.Default.Add(m_stethoscope.Peripheral);
    }

    public void Dispose()
    {
        m_manager.Dispose();
        SimulatedRadio.Default.Remove(m_stethoscope.Peripheral);
        m_stethoscope.Dispose();
    }

    [Fact]
    public async Task PairAndConnectById_FindsTheDataServiceAndDisconnects()
    {
        var device = m_manager.CreateIxsavioDevice(Id, IxsavioDeviceType.Core2);
        var disconnected = new TaskCompletionSource();
        device.Disconnected += (_, _) => disconnected.TrySetResult();

        // Pairing comes before connecting, and both states are then checked on the simulated
        // peripheral as well as on the device object.
        await device.PairAsync();
        await device.ConnectAsync();

        Assert.True(m_stethoscope.Peripheral.IsPaired);
        Assert.True(m_stethoscope.Peripheral.IsConnected);
        Assert.Equal(DeviceState.Connected, device.State);

        await device.DisconnectAsync();
        await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.False(m_stethoscope.Peripheral.IsConnected);
        // Disconnecting puts the state back to Initalised, with the enum's own spelling.
        Assert.Equal(DeviceState.Initalised, device.State);
    }

    [Fact]
    public async Task Connect_ReadsFirmwareAndStreamingReportsTheBattery()
    {
        m_stethoscope.BatteryLevel = 64;
        // The trailing space checks that the firmware string is trimmed before parsing: "3.4.12 "
        // must come back as "3.4.12", with major 3, minor 4 and revision 12.
        m_stethoscope.FirmwareRevision = "3.4.12 ";
        var device = m_manager.CreateIxsavioDevice(Id, IxsavioDeviceType.Core2);
        var battery = new TaskCompletionSource<byte>();
        device.BatteryLevelChanged += (_, e) => battery.TrySetResult(e.Level);

        await device.ConnectAsync();
        await device.StartStreamDataAsync();
        // The battery level is reported by event while streaming runs. Waiting for it before
        // stopping ensures that at least one report came in.
        var level = await battery.Task.WaitAsync(TimeSpan.FromSeconds(5));
        await device.StopStreamingDataAsync();

        Assert.Equal(64, level);
        Assert.Equal(64, device.BatteryLevel);
        Assert.Equal("3.4.12", device.FirmwareVersion.Version);
        Assert.Equal((3, 4, 12), (device.FirmwareVersion.Major, device.FirmwareVersion.Minor, device.FirmwareVersion.Revision));
    }

    [Fact]
    public async Task NoiseCancelling_IsWrittenToAndReadBackFromTheDevice()
    {
        // The Core2 device object also implements IActiveNoiseCanceling. The cast back to
        // IIxsavioDevice is there only to reach ConnectAsync.
        var device = (IActiveNoiseCanceling)m_manager.CreateIxsavioDevice(Id, IxsavioDeviceType.Core2);
        await ((IIxsavioDevice)device).ConnectAsync();

        await device.SetNoiseCancellationAsync(true);
        // Each setting is checked on the simulated stethoscope and by reading it back, so a value
        // kept only on the host side would not pass.
        Assert.True(m_stethoscope.NoiseCancelling);
        Assert.True(await device.GetNoiseCancellingAsync());

        await device.SetNoiseCancellationAsync(false);
        Assert.False(m_stethoscope.NoiseCancelling);
        Assert.False(await device.GetNoiseCancellingAsync());
    }
}
