using System;
using System.Threading.Tasks;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// A Bluetooth LE device reached through an <see cref="IBleAdapter"/>.
    /// </summary>
    public interface IBleDevice : IDisposable
    {
        string Id { get; }

        /// <summary>
        /// Whether the adapter reports the device's signal level (RSSI).
        /// </summary>
        bool SignalLevelSupported { get; }

        string Name { get; }

        event EventHandler<ConnectionStatusEventArgs> ConnectionStateChanged;

        event EventHandler<SignalLevelChangedEventArgs> SignalLevelChanged;

        Task ConnectAsync(bool encryptConnection = false);

        Task PairAsync();

        /// <summary>
        /// The primary service with this UUID, or null when the device has none.
        /// </summary>
        Task<IGattService> GetGattServiceAsync(Guid uuid);
    }
}
