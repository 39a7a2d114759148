using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ixsavio.Sdk.Ble.Core.OS
{
    /// <summary>
    /// Lists the computer's Bluetooth radios through the Windows Bluetooth API, with the LMP version
    /// each radio reports.
    /// </summary>
    internal class BluetoothRadio : IBluetoothRadio
    {
        internal static readonly BluetoothRadio Instance = new BluetoothRadio();

        public IReadOnlyList<IBluetoothRadioInfo> GetRadios()
        {
            var radios = new List<IBluetoothRadioInfo>();
            var findParams = new NativeMethods.BluetoothFindRadioParams { dwSize = Marshal.SizeOf<NativeMethods.BluetoothFindRadioParams>() };

            var find = NativeMethods.BluetoothFindFirstRadio(ref findParams, out var radio);
            if (find == IntPtr.Zero)
            {
                // No radio at all: the search handle is null and there is nothing to close.
                return radios;
            }

            try
            {
                do
                {
                    using (var handle = new RadioHandle(radio))
                    {
                        if (NativeMethods.DeviceIoControl(handle, NativeMethods.IoctlBthGetLocalInfo, IntPtr.Zero, 0,
                                out var info, Marshal.SizeOf<NativeMethods.BthLocalRadioInfo>(), out _, IntPtr.Zero))
                        {
                            radios.Add(new RadioInfo(info.radioInfo.lmpVersion));
                        }
                    }
                }
                while (NativeMethods.BluetoothFindNextRadio(find, out radio));
            }
            finally
            {
                NativeMethods.BluetoothFindRadioClose(find);
            }

            return radios;
        }

        private sealed class RadioInfo : IBluetoothRadioInfo
        {
            internal RadioInfo(int lmpVersion)
            {
                LmpVersion = lmpVersion;
            }

            public int LmpVersion { get; }
        }
    }
}
