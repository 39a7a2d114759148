// Stand-in for the Windows Runtime interop extensions (namespace System.IO) over the simulated
// radio: a Windows Runtime input stream read as a .NET Stream.
using Windows.Storage.Streams;

namespace System.IO;

public static class WindowsRuntimeStreamExtensions
{
    public static Stream AsStreamForRead(this IInputStream windowsRuntimeStream)
    {
        return ((ByteInputStream)windowsRuntimeStream).Open();
    }
}
