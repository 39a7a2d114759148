/*
 * Event data that carries a new battery level as a single byte, which is read-only after
 * construction.
 */
using System;

namespace Ixsavio.Sdk.Core
{
    public class BatteryLevelChangedEventArgs : EventArgs
    {
        private readonly byte _level;

        public BatteryLevelChangedEventArgs(byte level)
        {
            _level = level;
        }

        public byte Level => _level;
    }
}
