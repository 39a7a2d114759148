/*
 * Tests the native adapter with one Core2 stethoscope, which the constructor adds to the shared
 * radio and Dispose removes. Pairing must finish when the stethoscope asks only for confirmation.
 * A device object whose link dropped must be able to connect again.
 */
using Ixsavio.Sdk;
using Ixsavio.Sdk.Ble.Windows;
using SimulatedBluetooth;
using Xunit;

namespace Program.Tests.Sdk;

[Collection(SimulatedRadioCollection.Name)]
public sealed class NativeBleAdapterTests : IDisposable
{
    private const string Id = "00A1B2C3D4EA";
    private readonly SimulatedStethoscope m_stethoscope = new SimulatedStethoscope(StethoscopeModel.Core2, 0x00A1B2C3D4EA);

    public NativeBleAdapterTests()
    {
        SimulatedRadio.Default.Add(m_stethoscope.Peripheral);
    }

    public void Dispose()
    {
        SimulatedRadio.Default.Remove(m_stethoscope.Peripheral);
        m_stethoscope.Dispose();
    }

    [Fact]
    public async Task PairAsync_StethoscopeAsksToConfirm_IsPaired()
    {
        // With ConfirmOnly pairing there is no PIN to enter, so PairAsync must accept the
        // confirmation for IsPaired to become true.
        m_stethoscope.Peripheral.PairingKind = SimulatedPairingKind.ConfirmOnly;
        using var manager = new IxsavioDeviceManager();
        var device = manager.CreateIxsavioDevice(Id, IxsavioDeviceType.Core2);

        await device.PairAsync();

        Assert.True(m_stethoscope.Peripheral.IsPaired);
    }

    [Fact]
    public async Task ConnectAsync_AfterTheLinkDropped_ConnectsAgain()
    {
        using var adapter = new NativeBleAdapter();
        using var device = await adapter.CreateBleDeviceAsync(Id, false);
        await device.ConnectAsync(false);
        Assert.True(m_stethoscope.Peripheral.IsConnected);

        // DropLink ends the connection from the stethoscope's side with no DisconnectAsync call.
        // The second ConnectAsync on the same device object must then build a new link.
        m_stethoscope.Peripheral.DropLink();
        Assert.False(m_stethoscope.Peripheral.IsConnected);
        await device.ConnectAsync(false);

        Assert.True(m_stethoscope.Peripheral.IsConnected);
    }
}
