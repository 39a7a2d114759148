using Ixsavio.Sdk.Ble.Core;

namespace Ixsavio.Sdk.Ble.Windows
{
    public partial class NativeBleAdapter
    {
        /// <summary>
        /// Stops a running scan, detaches the watcher's handlers and ends the radio monitoring, so
        /// the adapter raises no event once disposed. Repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (Status != BleAdapterStatus.Created && Status != BleAdapterStatus.Stopped && Status != BleAdapterStatus.Stopping)
                {
                    Stop();
                }

                _watcher.Added -= Watcher_Added;
                _watcher.Updated -= Watcher_Updated;
                _watcher.Removed -= Watcher_Removed;
                _watcher.EnumerationCompleted -= Watcher_EnumerationCompleted;
                _watcher.Stopped -= Watcher_Stopped;
                _watcher = null;

                StopMonitoring();
                _enumerationCompleted.Dispose();

                lock (_devices)
                {
                    _devices.Clear();
                }
            }

            _isDisposed = true;
        }
    }
}
