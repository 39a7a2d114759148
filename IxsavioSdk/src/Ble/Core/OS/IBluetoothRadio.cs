using System.Collections.Generic;

namespace Ixsavio.Sdk.Ble.Core.OS
{
    internal interface IBluetoothRadio
    {
        /// <summary>
        /// The Bluetooth radios of this computer; empty when there is none.
        /// </summary>
        IReadOnlyList<IBluetoothRadioInfo> GetRadios();
    }
}
