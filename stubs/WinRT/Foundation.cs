// Stand-in for the Windows Runtime API (Windows.Foundation) over the simulated radio: async
// operations, typed event handlers and deferrals.
namespace Windows.Foundation;

/// <summary>
/// An asynchronous operation with a result; awaited or turned into a Task through the
/// extensions in WindowsRuntimeSystemExtensions.
/// </summary>
public interface IAsyncOperation<TResult>
{
}

public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

/// <summary>
/// Lets an event handler finish its work after it returns; the raiser waits for Complete.
/// </summary>
public sealed class Deferral
{
    private Action m_completed;

    internal Deferral(Action completed)
    {
        m_completed = completed;
    }

    public void Complete()
    {
        Interlocked.Exchange(ref m_completed, null)?.Invoke();
    }
}

/// <summary>
/// An IAsyncOperation over a Task; the work runs on the thread pool as in the Windows Runtime.
/// </summary>
internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
{
    internal AsyncOperation(Task<TResult> task)
    {
        Task = task;
    }

    internal Task<TResult> Task { get; }
}

internal static class AsyncOperation
{
    internal static IAsyncOperation<TResult> Run<TResult>(Func<TResult> work)
    {
        return new AsyncOperation<TResult>(Task.Run(work));
    }

    internal static IAsyncOperation<TResult> Run<TResult>(Func<Task<TResult>> work)
    {
        return new AsyncOperation<TResult>(Task.Run(work));
    }
}
