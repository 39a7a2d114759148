using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Core;
using Ixsavio.Sdk.Core.Protocol;
using Serilog;

namespace Ixsavio.Sdk
{
    /// <summary>
    /// The Ixsavio Duo: a Core that also records ECG. Its 20-byte packets carry, after the status
    /// and counter bytes, 12 bytes of ADPCM audio (24 samples) and 3 ECG samples of 16 bits, little
    /// endian, at 500 samples per second. The ECG is run through the ECG filter.
    /// </summary>
    public class IxsavioDuo : IxsavioCore
    {
        private const int AudioPayloadLength = 12;

        private readonly Ecg.Filter _ecgFilter;

        internal IxsavioDuo(Ecg.Filter ecgFilter, IBleAdapter adapter, IPacketDispatcher packetDispatcher, IIxsavioDeviceContainer container,
            BleDeviceAdvertisement deviceAdvertisement, bool isAutoUpdateSupported)
            : base(adapter, packetDispatcher, container, deviceAdvertisement, isAutoUpdateSupported)
        {
            _ecgFilter = ecgFilter ?? throw new ArgumentNullException(nameof(ecgFilter));
        }

        public override IxsavioDeviceType DeviceType => IxsavioDeviceType.Duo;

        private protected override byte ChannelMask => StethoscopeChannel | EcgChannel;

        private protected override IxsavioDeviceData ConvertProtocolPacketIntoDeviceData(IProtocolPacket packet)
        {
            var payload = packet.AdpcmData.ToArray();
            var audio = DecodeAudio(payload.Take(AudioPayloadLength).ToArray());

            var ecg = new List<byte>();
            for (var i = AudioPayloadLength; i + 1 < payload.Length; i += 2)
            {
                var filtered = _ecgFilter.FilterSample((short)(payload[i] | (payload[i + 1] << 8)));
                ecg.Add((byte)filtered);
                ecg.Add((byte)(filtered >> 8));
            }

            return new IxsavioDeviceData(audio, ecg);
        }

        protected internal override void ResetCodecsAndFilters()
        {
            base.ResetCodecsAndFilters();
            _ecgFilter.Reset();
        }

        /// <summary>
        /// Reads the firmware revision from the device-information service.
        /// </summary>
        private protected override async Task ProcessUUIDCharacteristic(IGattService service)
        {
            var information = await BleDevice.GetGattServiceAsync(BluetoothGattServiceUuids.DeviceInformationServiceUuid);
            var revision = information == null ? null : await information.GetGattCharacteristicAsync(BluetoothGattCharacteristicUuids.SoftwareRevisionCharacteristicUuid);
            if (revision == null)
            {
                Log.Warning("Firmware revision GATT Characteristic not found");
                return;
            }

            FirmwareVersion = new DuoFirmwareInfo(Encoding.UTF8.GetString(await revision.ReadValueAsync()).Trim(' ', '\0'));
        }
    }
}
