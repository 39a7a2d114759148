/*
 * Event arguments that carry the BleAdapterType of an added adapter, fixed when constructed.
 */
using System;

namespace Ixsavio.Sdk.Ble.Core
{
    public class AdapterAddedEventArgs : EventArgs
    {
        private readonly BleAdapterType adapterType;

        public AdapterAddedEventArgs(BleAdapterType adapterType)
        {
            this.adapterType = adapterType;
        }

        public BleAdapterType AdapterType => adapterType;
    }
}
