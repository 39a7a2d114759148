using System;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// UUIDs of the stethoscope's own GATT services. The device's own UUIDs are not part of this
    /// source, so they are set here, once, and the simulated stethoscope uses the same values.
    /// </summary>
    public static class IxsavioGattServicesUuids
    {
        /// <summary>
        /// Audio (and ECG) data service of the Core and the Duo.
        /// </summary>
        public static readonly Guid DataServiceUuid = new Guid("bb075329-34a8-4b90-affd-c7f1e3b3c010");

        /// <summary>
        /// Audio data service of the Core 2; it also holds the ANC characteristic.
        /// </summary>
        public static readonly Guid Core2DataServiceUuid = new Guid("3f5fb1b6-c8f2-47dd-8a45-1dd6dfad5094");
    }
}
