// Stand-in for the Windows Runtime interop extensions (namespace System) over the simulated
// radio: awaiting an IAsyncOperation and turning it into a Task.
using System.Runtime.CompilerServices;
using Windows.Foundation;

namespace System;

public static class WindowsRuntimeSystemExtensions
{
    public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
    {
        return ((AsyncOperation<TResult>)source).Task;
    }

    public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
    {
        return source.AsTask().GetAwaiter();
    }
}
