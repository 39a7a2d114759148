using System;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// Standard GATT characteristics the SDK uses, as assigned by the Bluetooth SIG.
    /// </summary>
    public static class BluetoothGattCharacteristicUuids
    {
        public static readonly Guid BatteryCharacteristicUuid = UuidHelpers.ConvertToGuid("2a19");

        public static readonly Guid SoftwareRevisionCharacteristicUuid = UuidHelpers.ConvertToGuid("2a28");
    }
}
