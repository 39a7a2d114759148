using System.Collections.Generic;

namespace Ixsavio.Sdk.Core.Protocol
{
    /// <summary>
    /// Decoded data of one or more packets: 16-bit little-endian audio samples, and ECG samples
    /// of a Duo in the same layout.
    /// </summary>
    public interface IDeviceData
    {
        IList<byte> StethoscopeData { get; }

        IList<byte> EcgData { get; }
    }
}
