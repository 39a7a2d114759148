/*
 * Event data that reports whether an adapter is now connected, as a read-only flag set at
 * construction.
 */
using System;

namespace Ixsavio.Sdk.Core
{
    public class AdapterConnectionStateChangedEventArgs : EventArgs
    {
        private readonly bool _isConnected;

        public AdapterConnectionStateChangedEventArgs(bool isConnected)
        {
            _isConnected = isConnected;
        }

        public bool IsConnected => _isConnected;
    }
}
