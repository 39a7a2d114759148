using System;
using System.Threading.Tasks;

namespace Ixsavio.Sdk.Ble.Core
{
    public interface IGattCharacteristic : IDisposable
    {
        /// <summary>
        /// Raised for each notification or indication once they are enabled.
        /// </summary>
        event EventHandler<GattValueChangedEventArgs> ValueChanged;

        Task<byte[]> ReadValueAsync();

        Task WriteValueAsync(byte[] value, bool writeWithoutResponse);

        Task EnableNotificationAsync(bool asIndication = false);

        Task DisableNotificationAsync(bool asIndication = false);
    }
}
