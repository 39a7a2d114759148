/*
 * Immutable holder for one parsed protocol packet: a codec reset flag, a one-byte sequence number,
 * an optional battery level and the ADPCM payload bytes.
 */
using System.Collections.Generic;

namespace Ixsavio.Sdk.Core.Protocol
{
    public class IxsavioDevicePacket : IProtocolPacket
    {
        private readonly bool _codecReset;
        private readonly byte _sequenceNumber;
        /// <summary>
        /// Nullable, so a packet without a battery reading can leave it as null.
        /// </summary>
        private readonly byte? _batteryLevel;
        private readonly IList<byte> _adpcmData;

        public IxsavioDevicePacket(bool codecReset, byte sequenceNumber, byte? batteryLevel, IList<byte> adpcmData)
        {
            _sequenceNumber = sequenceNumber;
            _batteryLevel = batteryLevel;
            // The payload list is stored by reference, not copied.
            _adpcmData = adpcmData;
            _codecReset = codecReset;
        }

        public bool CodecReset => _codecReset;

        public byte SequenceNumber => _sequenceNumber;

        public byte? BatteryLevel => _batteryLevel;

        public IList<byte> AdpcmData => _adpcmData;
    }
}
