using System;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// Standard GATT services the SDK uses, as assigned by the Bluetooth SIG.
    /// </summary>
    public static class BluetoothGattServiceUuids
    {
        public static readonly Guid GenericAccessServiceUuid = UuidHelpers.ConvertToGuid("1800");

        public static readonly Guid DeviceInformationServiceUuid = UuidHelpers.ConvertToGuid("180a");

        public static readonly Guid BatteryServiceUuid = UuidHelpers.ConvertToGuid("180f");
    }
}
