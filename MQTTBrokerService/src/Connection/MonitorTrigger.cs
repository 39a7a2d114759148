namespace MQTTBrokerService.Connection;

/// <summary>
/// Wake-up helper for the MQTT monitor loop: returns as soon as the timeout elapses OR
/// the signal is released, and reports which of the two happened.
/// </summary>
internal static class MonitorTrigger
{
    internal enum WakeReason
    {
        DelayElapsed,
        NetworkSignal,
        Cancelled
    }

    internal static async Task<WakeReason> WaitAsync(SemaphoreSlim signal, TimeSpan timeout, CancellationToken stop)
    {
        try
        {
            // Returns true if the signal was taken before the timeout, false if the timeout
            // elapsed first; each signal release is consumed by one wait.
            var triggered = await signal.WaitAsync(timeout, stop);

            // Cancellation is checked before the triggered flag, so a stop request wins even when
            // the wait also succeeded.
            if (stop.IsCancellationRequested)
            {
                return WakeReason.Cancelled;
            }

            return triggered ? WakeReason.NetworkSignal : WakeReason.DelayElapsed;
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
            return WakeReason.Cancelled;
        }
    }
}
