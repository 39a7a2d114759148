using System;

namespace Ixsavio.Sdk.Ble.Core
{
    /// <summary>
    /// Carries a device's connection state at the moment the event is raised.
    /// </summary>
    public class ConnectionStatusEventArgs : EventArgs
    {
        private readonly bool _isConnected;

        public ConnectionStatusEventArgs(bool isConnected)
        {
            _isConnected = isConnected;
        }

        public bool IsConnected => _isConnected;
    }
}
