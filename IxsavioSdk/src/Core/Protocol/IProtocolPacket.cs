using System.Collections.Generic;

namespace Ixsavio.Sdk.Core.Protocol
{
    /// <summary>
    /// One packet as parsed from the data characteristic, before decoding.
    /// </summary>
    public interface IProtocolPacket
    {
        bool CodecReset { get; }

        byte SequenceNumber { get; }

        byte? BatteryLevel { get; }

        IList<byte> AdpcmData { get; }
    }
}
