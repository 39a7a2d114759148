using System;
using System.Threading.Tasks;

namespace Ixsavio.Sdk.Ble.Core
{
    public interface IGattService : IDisposable
    {
        /// <summary>
        /// The characteristic with this UUID, or null when the service has none.
        /// </summary>
        Task<IGattCharacteristic> GetGattCharacteristicAsync(Guid uuid);
    }
}
