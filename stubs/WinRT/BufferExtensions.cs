// Stand-in for the Windows Runtime interop extensions (namespace
// System.Runtime.InteropServices.WindowsRuntime): the namespace the callers import; they call
// none of its buffer extensions.
namespace System.Runtime.InteropServices.WindowsRuntime;

public static class WindowsRuntimeBufferExtensions
{
}
