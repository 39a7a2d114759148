namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// The scan state of an adapter. The names match those of the Windows device watcher, whose
    /// status the native adapter converts by name.
    /// </summary>
    public enum BleAdapterStatus
    {
        Created,
        Started,
        EnumerationCompleted,
        Stopping,
        Stopped,
        Aborted
    }
}
