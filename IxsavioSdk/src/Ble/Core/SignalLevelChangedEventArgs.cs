/*
 * Event data that carries a new signal level as a signed byte, fixed at construction.
 */
using System;

namespace Ixsavio.Sdk.Ble.Core
{
    public class SignalLevelChangedEventArgs : EventArgs
    {
        private readonly sbyte signalLevel;

        public SignalLevelChangedEventArgs(sbyte signalLevel)
        {
            this.signalLevel = signalLevel;
        }

        public sbyte SignalLevel { get { return signalLevel; } }
    }
}
