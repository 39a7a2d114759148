// Stand-in for the Windows Runtime API (Windows.Devices.Enumeration pairing) over the simulated
// radio: pairing and unpairing a simulated peripheral, with custom pairing ceremonies.
using SimulatedBluetooth;
using Windows.Foundation;

namespace Windows.Devices.Enumeration;

[Flags]
public enum DevicePairingKinds
{
    None = 0,
    ConfirmOnly = 1,
    ProvidePin = 2,
}

public enum DevicePairingProtectionLevel
{
    None,
}

public enum DevicePairingResultStatus
{
    Paired,
    NotReadyToPair,
    AlreadyPaired,
    AuthenticationFailure,
    AuthenticationNotAllowed,
    RequiredHandlerNotRegistered,
    RejectedByHandler,
}

public enum DeviceUnpairingResultStatus
{
    Unpaired,
    AlreadyUnpaired,
}

public sealed class DevicePairingResult
{
    internal DevicePairingResult(DevicePairingResultStatus status)
    {
        Status = status;
    }

    public DevicePairingResultStatus Status { get; }
}

public sealed class DeviceUnpairingResult
{
    internal DeviceUnpairingResult(DeviceUnpairingResultStatus status)
    {
        Status = status;
    }

    public DeviceUnpairingResultStatus Status { get; }
}

/// <summary>
/// The pairing of one device. IsPaired is the state last read or updated into its
/// DeviceInformation.
/// </summary>
public sealed class DeviceInformationPairing
{
    private readonly DeviceInformation m_deviceInformation;

    internal DeviceInformationPairing(DeviceInformation deviceInformation)
    {
        m_deviceInformation = deviceInformation;
        Custom = new DeviceInformationCustomPairing(deviceInformation);
    }

    public bool IsPaired => (bool)m_deviceInformation.Properties[DeviceInformation.IsPairedKey];

    public DeviceInformationCustomPairing Custom { get; }

    /// <summary>
    /// Drops the bond on this side; the peripheral need not be in range.
    /// </summary>
    public IAsyncOperation<DeviceUnpairingResult> UnpairAsync()
    {
        return AsyncOperation.Run(() =>
        {
            SimulatedPeripheral peripheral = m_deviceInformation.Peripheral;
            if (!peripheral.IsPaired)
            {
                return new DeviceUnpairingResult(DeviceUnpairingResultStatus.AlreadyUnpaired);
            }
            peripheral.Unpair();
            return new DeviceUnpairingResult(DeviceUnpairingResultStatus.Unpaired);
        });
    }
}

/// <summary>
/// Pairing in which the app takes part: when the peripheral asks for a ceremony the app
/// offered, PairingRequested is raised and pairing waits for the handler and every deferral it
/// took, then pairs with what the handler accepted.
/// </summary>
public sealed class DeviceInformationCustomPairing
{
    private readonly DeviceInformation m_deviceInformation;

    internal DeviceInformationCustomPairing(DeviceInformation deviceInformation)
    {
        m_deviceInformation = deviceInformation;
    }

    public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

    public IAsyncOperation<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported)
    {
        return AsyncOperation.Run(() => PairAsyncCore(pairingKindsSupported));
    }

    /// <summary>
    /// The simulated link has no protection levels to choose from, so the level asks nothing
    /// more.
    /// </summary>
    public IAsyncOperation<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported, DevicePairingProtectionLevel minProtectionLevel)
    {
        return AsyncOperation.Run(() => PairAsyncCore(pairingKindsSupported));
    }

    private async Task<DevicePairingResult> PairAsyncCore(DevicePairingKinds pairingKindsSupported)
    {
        SimulatedPeripheral peripheral = m_deviceInformation.Peripheral;
        if (peripheral.IsPaired)
        {
            return new DevicePairingResult(DevicePairingResultStatus.AlreadyPaired);
        }
        if (peripheral.Radio == null || !peripheral.Radio.IsOn || !peripheral.Connect())
        {
            return new DevicePairingResult(DevicePairingResultStatus.NotReadyToPair);
        }
        try
        {
            DevicePairingKinds ceremony = peripheral.PairingKind switch
            {
                SimulatedPairingKind.ConfirmOnly => DevicePairingKinds.ConfirmOnly,
                SimulatedPairingKind.ProvidePin => DevicePairingKinds.ProvidePin,
                _ => DevicePairingKinds.None,
            };
            string pin = null;
            if (ceremony != DevicePairingKinds.None)
            {
                if ((pairingKindsSupported & ceremony) == 0)
                {
                    return new DevicePairingResult(DevicePairingResultStatus.AuthenticationNotAllowed);
                }
                TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> handler = PairingRequested;
                if (handler == null)
                {
                    return new DevicePairingResult(DevicePairingResultStatus.RequiredHandlerNotRegistered);
                }
                DevicePairingRequestedEventArgs args = new DevicePairingRequestedEventArgs(m_deviceInformation, ceremony);
                try
                {
                    handler(this, args);
                }
                finally
                {
                    args.HandlerReturned();
                }
                await args.Completion;
                if (!args.Accepted)
                {
                    return new DevicePairingResult(DevicePairingResultStatus.RejectedByHandler);
                }
                pin = args.AcceptedPin;
            }
            return new DevicePairingResult(peripheral.Pair(pin) ? DevicePairingResultStatus.Paired : DevicePairingResultStatus.AuthenticationFailure);
        }
        finally
        {
            peripheral.Disconnect();
        }
    }
}

/// <summary>
/// A ceremony the peripheral asks for. The handler accepts, with the PIN when one is asked,
/// either before it returns or later under a deferral.
/// </summary>
public sealed class DevicePairingRequestedEventArgs
{
    private readonly TaskCompletionSource m_completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
    // The handler itself counts as one hold until it returns; each deferral is another.
    private int m_holds = 1;

    internal DevicePairingRequestedEventArgs(DeviceInformation deviceInformation, DevicePairingKinds pairingKind)
    {
        DeviceInformation = deviceInformation;
        PairingKind = pairingKind;
    }

    public DeviceInformation DeviceInformation { get; }

    public DevicePairingKinds PairingKind { get; }

    internal bool Accepted { get; private set; }

    internal string AcceptedPin { get; private set; }

    internal Task Completion => m_completion.Task;

    public void Accept()
    {
        Accepted = true;
    }

    public void Accept(string pin)
    {
        AcceptedPin = pin;
        Accepted = true;
    }

    public Deferral GetDeferral()
    {
        Interlocked.Increment(ref m_holds);
        return new Deferral(Release);
    }

    internal void HandlerReturned()
    {
        Release();
    }

    private void Release()
    {
        if (Interlocked.Decrement(ref m_holds) == 0)
        {
            m_completion.TrySetResult();
        }
    }
}
