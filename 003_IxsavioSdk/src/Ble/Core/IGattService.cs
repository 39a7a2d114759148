using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixsavio.Sdk.Ble.Core
{
    public interface IGattService : IDisposable
    {
        Guid Uuid { get; }

        GattServiceUuidType ServiceType { get; }

        Task<IReadOnlyList<IGattCharacteristic>> GetGattCharacteristicsAsync();

        /// <summary>
        /// The characteristic with this UUID, or null when the service has none.
        /// </summary>
        Task<IGattCharacteristic> GetGattCharacteristicAsync(Guid uuid);
    }
}
