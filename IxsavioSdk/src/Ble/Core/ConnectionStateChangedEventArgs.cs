using System;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// Carries whether the adapter's radio is usable after the change.
    /// </summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        private readonly bool _isConnected;

        public ConnectionStateChangedEventArgs(bool isConnected)
        {
            _isConnected = isConnected;
        }

        public bool IsConnected => _isConnected;
    }
}
