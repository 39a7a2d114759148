using System;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// UUIDs of the stethoscope's own GATT characteristics. The device's own UUIDs are not part of
    /// this source, so they are set here, once, and the simulated stethoscope uses the same values.
    /// </summary>
    public static class IxsavioGattCharacteristicUuids
    {
        /// <summary>
        /// Data characteristic of the Core and the Duo: notifies packets, takes commands.
        /// </summary>
        public static readonly Guid DataCharacteristicUuid = new Guid("cd0f2b55-f7e4-4e0f-a021-d1833d36e925");

        /// <summary>
        /// Data characteristic of the Core 2: notifies packets, takes commands.
        /// </summary>
        public static readonly Guid Core2DataCharacteristicUuid = new Guid("4d09d3a1-eaef-4226-92eb-803430b6e5f9");

        /// <summary>
        /// Active noise cancelling of the Core 2: one byte, 1 on and 0 off.
        /// </summary>
        public static readonly Guid AncCharacteristicsUuid = new Guid("4da37678-a728-4c3f-bcf0-91b7cbef3ef4");
    }
}
