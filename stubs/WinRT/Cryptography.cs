// Stand-in for the Windows Runtime API (Windows.Security.Cryptography) over the simulated
// radio: copying between buffers and byte arrays.
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography;

public static class CryptographicBuffer
{
    public static IBuffer CreateFromByteArray(byte[] value)
    {
        return new ByteBuffer((byte[])value.Clone());
    }

    public static void CopyToByteArray(IBuffer buffer, out byte[] value)
    {
        value = buffer == null ? null : (byte[])ByteBuffer.BytesOf(buffer).Clone();
    }
}
