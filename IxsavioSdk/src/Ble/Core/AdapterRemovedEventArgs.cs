/*
 * Event arguments that carry the BleAdapterType of a removed adapter, fixed when constructed.
 */
using System;

namespace Ixsavio.Sdk.Ble.Core
{
    public class AdapterRemovedEventArgs : EventArgs
    {
        private readonly BleAdapterType adapterType;

        public AdapterRemovedEventArgs(BleAdapterType adapterType)
        {
            this.adapterType = adapterType;
        }

        public BleAdapterType AdapterType => adapterType;
    }
}
