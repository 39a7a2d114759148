using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixsavio.Sdk.Ble.Core;
using Ixsavio.Sdk.Core;
using Ixsavio.Sdk.Core.Protocol;

namespace Ixsavio.Sdk
{
    /// <summary>
    /// The Ixsavio Core stethoscope. Its data characteristic notifies packets of 20 bytes: a status
    /// byte (codec-reset flag in the high bit, battery level in the low seven), a packet counter
    /// whose low nibble is the sequence number, and 18 bytes of ADPCM audio (36 samples). It takes
    /// 4-byte commands: 0x40 with a channel mask starts streaming those channels (mask 0 stops),
    /// 0x80 resets the device's codec.
    /// </summary>
    public class IxsavioCore : BaseIxsavioDevice
    {
        /// <summary>
        /// Channel mask bits of the streaming command.
        /// </summary>
        internal const byte StethoscopeChannel = 0x01;
        internal const byte EcgChannel = 0x02;

        internal IxsavioCore(IBleAdapter adapter, IPacketDispatcher packetDispatcher, IIxsavioDeviceContainer container,
            BleDeviceAdvertisement deviceAdvertisement, bool isAutoUpdateSupported)
            : base(adapter, packetDispatcher, container, deviceAdvertisement, isAutoUpdateSupported)
        {
        }

        public override IxsavioDeviceType DeviceType => IxsavioDeviceType.Core;

        public override bool IsPairingRequired => false;

        /// <summary>
        /// The channels asked for when streaming starts.
        /// </summary>
        private protected virtual byte ChannelMask => StethoscopeChannel;

        private protected override async Task EnableGattIndications()
        {
            await GattCharacteristic.EnableNotificationAsync(false);
            await ToggleAudioPacketAsync(ChannelMask);
        }

        private protected override async Task DisableGattIndications()
        {
            await ToggleAudioPacketAsync(0);
            await GattCharacteristic.DisableNotificationAsync(false);
        }

        private protected override byte ProcessBatteryLevelValue(byte rawBatteryValue) => (byte)(rawBatteryValue & BatteryLevelMask);

        private protected override IProtocolPacket ParseProtocolPacketFromBuffer(byte[] buffer) => CreateIxsavioPacket(buffer);

        /// <summary>
        /// Decodes the ADPCM payload and runs each sample through the audio filter and the gain.
        /// </summary>
        private protected override IxsavioDeviceData ConvertProtocolPacketIntoDeviceData(IProtocolPacket packet)
        {
            return new IxsavioDeviceData(DecodeAudio(packet.AdpcmData.ToArray()));
        }

        private protected override Task OnServicesDiscovered(IGattService service) => ProcessUUIDCharacteristic(service);

        /// <summary>
        /// Sets up the characteristics beyond the data characteristic once the data service is
        /// found; the Core has none.
        /// </summary>
        private protected virtual Task ProcessUUIDCharacteristic(IGattService service) => Task.CompletedTask;

        private protected virtual async Task ToggleAudioPacketAsync(byte channelMask)
        {
            await GattCharacteristic.WriteValueAsync(new byte[] { (byte)(0x40 | channelMask), 0x00, 0x00, 0x00 }, true);
        }

        /// <summary>
        /// Keeps the low nibble of the packet counter, so sequence numbers run 0 to 15.
        /// </summary>
        private protected virtual byte SequenceFromCount(byte count) => (byte)(count & IxsavioCore2.SequenceNumberMask);

        private protected virtual IProtocolPacket CreateIxsavioPacket(byte[] packetData)
        {
            var status = packetData[0];
            var codecReset = (status & CodecResetFlagMask) != 0;
            var battery = (byte)(status & BatteryLevelMask);

            return new IxsavioDevicePacket(codecReset, SequenceFromCount(packetData[1]), battery, packetData.Skip(2).ToList());
        }

        private protected List<byte> DecodeAudio(byte[] adpcm)
        {
            var pcm = Codec.Decode(adpcm).ToList();
            CopyByteArrayAndApplyTransform(pcm, FilterAndAmplify);
            return pcm;
        }

        private short FilterAndAmplify(short sample)
        {
            var value = Filter.FilterSample(sample) * Gain;
            return (short)Math.Clamp(Math.Round(value), short.MinValue, short.MaxValue);
        }
    }
}
