// Stand-in for the Windows Runtime interop extensions (namespace
// System.Runtime.InteropServices.WindowsRuntime) over the simulated radio: byte arrays as
// buffers and back.
using Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime;

public static class WindowsRuntimeBufferExtensions
{
    public static IBuffer AsBuffer(this byte[] source)
    {
        return new ByteBuffer(source);
    }

    public static byte[] ToArray(this IBuffer source)
    {
        return (byte[])ByteBuffer.BytesOf(source).Clone();
    }
}
