namespace Ixsavio.Sdk.Ble.Windows
{
    internal partial class NativeBleDevice
    {
        /// <summary>
        /// Detaches from the WinRT device and disposes it, which closes its connection.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                _bluetoothLeDevice.ConnectionStatusChanged -= OnConnectionStatusChanged;
                _bluetoothLeDevice.Dispose();
            }

            _isDisposed = true;
        }
    }
}
