/*
 * Classifies BLE GUIDs as recognized or unrecognized by checking them against two fixed sets, one
 * for services and one for characteristics. Each set mixes Ixsavio UUIDs with standard Bluetooth
 * ones.
 */
using System;
using System.Collections.Generic;
using Ixsavio.Sdk.Ble.Core;

namespace Ixsavio.Sdk.Extensions
{
    public static class GuidExtensions
    {
        /// <summary>
        /// Built once by the static initializer; a HashSet gives constant-time lookups and keeps a
        /// single copy of any repeated entry.
        /// </summary>
        private static readonly HashSet<Guid> KnownServices = new HashSet<Guid>
        {
            IxsavioGattServicesUuids.DataServiceUuid,
            IxsavioGattServicesUuids.Core2DataServiceUuid,
            BluetoothGattServiceUuids.GenericAccessServiceUuid,
            BluetoothGattServiceUuids.DeviceInformationServiceUuid,
            BluetoothGattServiceUuids.BatteryServiceUuid
        };

        /// <summary>
        /// Kept apart from KnownServices, so each method checks only its own set.
        /// </summary>
        private static readonly HashSet<Guid> KnownCharacteristics = new HashSet<Guid>
        {
            IxsavioGattCharacteristicUuids.DataCharacteristicUuid,
            IxsavioGattCharacteristicUuids.Core2DataCharacteristicUuid,
            IxsavioGattCharacteristicUuids.AncCharacteristicsUuid,
            BluetoothGattCharacteristicUuids.BatteryCharacteristicUuid,
            BluetoothGattCharacteristicUuids.SoftwareRevisionCharacteristicUuid
        };

        /// <summary>
        /// Any GUID not in the set maps to Unrecognized; nothing is thrown.
        /// </summary>
        public static GattServiceUuidType GetServiceType(this Guid uuid) =>
            KnownServices.Contains(uuid) ? GattServiceUuidType.Recognized : GattServiceUuidType.Unrecognized;

        /// <summary>
        /// For example, the battery characteristic UUID is Recognized here, while the battery
        /// service UUID counts only in GetServiceType.
        /// </summary>
        public static GattCharacteristicUuidType GetCharacteristicType(this Guid uuid) =>
            KnownCharacteristics.Contains(uuid) ? GattCharacteristicUuidType.Recognized : GattCharacteristicUuidType.Unrecognized;
    }
}
