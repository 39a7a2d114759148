using System;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// Characteristic properties; the bits are those of the Bluetooth specification, as Windows and
    /// the BGAPI driver report them.
    /// </summary>
    [Flags]
    public enum BleGattCharacteristicProperties : uint
    {
        None = 0,
        Broadcast = 0x1,
        Read = 0x2,
        WriteWithoutResponse = 0x4,
        Write = 0x8,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80,
        ReliableWrites = 0x100,
        WritableAuxiliaries = 0x200
    }
}
