using System;

namespace Ixsavio.Sdk
{
    /// <summary>
    /// Connection, streaming and recording flags of a device; Initalised is the state with no flag
    /// set.
    /// </summary>
    [Flags]
    public enum DeviceState
    {
        Initalised = 0,
        Connected = 1,
        Subscribed = 2,
        Recording = 4,
        Resetting = 8
    }
}
