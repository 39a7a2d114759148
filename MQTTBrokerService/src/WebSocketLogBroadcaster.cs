using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Broadcasts log messages to connected WebSocket clients.
/// This class runs its own WebSocket server on a separate port (default: 5000)
/// to driver the web dashboard with real-time log updates.
///
/// Thread Safety:
/// - All public methods are thread-safe
/// - Uses ConcurrentDictionary for client management
/// - Uses SemaphoreSlim (1,1) per client for serialized sends (no interleaving)
/// - Uses Interlocked for sequence numbering
/// - Uses lock-free queue for recent logs history
/// </summary>
public sealed class WebSocketLogBroadcaster : IDisposable
{
    private readonly HttpListener _httpListener;
    /// <summary>
    /// Each client owns its socket and a one-slot send lock; every send to that socket takes the
    /// lock, because a WebSocket allows only one outstanding send at a time.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, (WebSocket Ws, SemaphoreSlim SendLock)> _clients = new();
    private readonly ConcurrentQueue<LogEntry> _recentLogs = new();
    private readonly CancellationTokenSource _cts = new();
    private readonly int _maxRecentLogs;
    private readonly int _port;
    private Task? _listenerTask;
    /// <summary>
    /// Incremented with Interlocked, so concurrent broadcasts still get unique, increasing sequence
    /// numbers that let viewers order entries.
    /// </summary>
    private long _sequenceNumber = 0;
    private bool _disposed = false;
    private readonly Action<string>? _internalLogger;

    /// <summary>
    /// Creates a new WebSocket log broadcaster instance.
    /// </summary>
    /// <param name="port">Port to listen on (default: 5000)</param>
    /// <param name="maxRecentLogs">Maximum recent logs to keep in history (default: 100, for late joiners)</param>
    /// <param name="logger">Optional internal logger for diagnostics (defaults to Console.WriteLine)</param>
    public WebSocketLogBroadcaster(int port = 5000, int maxRecentLogs = 100, Action<string>? logger = null)
    {
        _port = port;
        _maxRecentLogs = maxRecentLogs;
        _internalLogger = logger;

        _httpListener = new HttpListener();
        // Both host forms are registered so a client that connects by name or by loopback address
        // matches a prefix.
        _httpListener.Prefixes.Add($"http://localhost:{port}/");
        _httpListener.Prefixes.Add($"http://127.0.0.1:{port}/");
    }

    /// <summary>
    /// Starts the WebSocket server.
    /// </summary>
    public void Start()
    {
        try
        {
            _httpListener.Start();
            // The accept loop runs on the thread pool so Start returns at once instead of waiting
            // on connections.
            _listenerTask = Task.Run(AcceptClientsAsync);
            LogInternal($"[WebSocketLogBroadcaster] Listening on ws://localhost:{_port}/");
        }
        catch (HttpListenerException ex)
        {
            LogInternal($"[WebSocketLogBroadcaster] Failed to start: {ex.Message}");
            LogInternal($"[WebSocketLogBroadcaster] Try running as Administrator or use 'netsh http add urlacl url=http://localhost:{_port}/ user=Everyone'");
        }
    }

    /// <summary>
    /// Stops the WebSocket server and closes all client connections.
    /// </summary>
    public void Stop()
    {
        _cts.Cancel();

        foreach (var (ws, sendLock) in _clients.Values)
        {
            try
            {
                if (ws.State == WebSocketState.Open)
                {
                    // The close handshake is started but not awaited, so the lock and socket are
                    // disposed right after without waiting for the peer.
                    ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "Server shutting down", CancellationToken.None);
                }
                // A send still queued on this lock then gets ObjectDisposedException, which the
                // broadcast task swallows.
                sendLock.Dispose();
                ws.Dispose();
            }
            catch
            {
                // Ignore errors during shutdown
            }
        }

        _clients.Clear();

        try
        {
            _httpListener.Stop();
        }
        catch
        {
            // Ignore errors during shutdown
        }

        LogInternal("[WebSocketLogBroadcaster] Stopped");
    }

    /// <summary>
    /// Broadcasts a log message to all connected clients using fire-and-forget pattern.
    /// This method does NOT block the calling thread and does NOT wait for send to complete.
    /// This prevents UI threads or other critical threads from stalling on slow/blocked clients.
    /// </summary>
    /// <param name="message">The log message to broadcast</param>
    /// <param name="level">Log level (INFO, DEBUG, WARN, ERROR)</param>
    public void Broadcast(string message, string level = "INFO")
    {
        // After disposal the listener and clients are gone, so a late call does nothing instead of
        // touching disposed state.
        if (_disposed)
            return;

        var entry = new LogEntry
        {
            Timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
            Level = level,
            Message = message,
            Sequence = Interlocked.Increment(ref _sequenceNumber)
        };

        // The entry goes into history before the send, so a client that connects meanwhile gets it
        // in replay. It can then see the same sequence number twice.
        _recentLogs.Enqueue(entry);

        // Trim recent logs - use loop to handle concurrent enqueues
        while (_recentLogs.Count > _maxRecentLogs)
        {
            // Several threads can trim at once and each removes one entry per pass, so the count
            // may briefly drop below the limit. With a limit of 100 and two racing enqueues, a
            // queue of 102 may end at 99.
            _recentLogs.TryDequeue(out _);
        }

        // Serialized once and shared by all clients, since the bytes are only read by each send.
        var json = JsonSerializer.Serialize(entry, LogJsonContext.Default.LogEntry);
        var bytes = Encoding.UTF8.GetBytes(json);

        // Fire and forget - do not block the caller on network I/O
        foreach (var kvp in _clients)
        {
            var (clientId, client) = kvp;
            var (ws, sendLock) = client;

            if (ws.State == WebSocketState.Open)
            {
                // Process asynchronously per client with per-client lock
                // Each send runs on its own task so the caller never waits on a slow socket. The
                // order in which clients receive separate broadcasts is therefore not guaranteed.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await sendLock.WaitAsync();
                        try
                        {
                            // The state is checked again under the lock because the socket may
                            // have closed while this task was waiting.
                            if (ws.State == WebSocketState.Open)
                            {
                                await ws.SendAsync(
                                    new ArraySegment<byte>(bytes),
                                    WebSocketMessageType.Text,
                                    true,
                                    CancellationToken.None);
                            }
                        }
                        finally
                        {
                            // Stop or cleanup may already have disposed the lock. The release
                            // swallows that so it cannot mask the send result.
                            try { sendLock.Release(); } catch (ObjectDisposedException) { }
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // Lock was disposed during shutdown
                    }
                    catch (WebSocketException)
                    {
                        // Client probably disconnected, will be cleaned up
                        if (_clients.TryRemove(clientId, out var removed))
                        {
                            // Only the task whose TryRemove succeeds disposes the entry, so two
                            // failing sends cannot dispose the same client twice.
                            try { removed.SendLock.Dispose(); } catch (ObjectDisposedException) { }
                            try { removed.Ws.Dispose(); } catch (ObjectDisposedException) { }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Defensive: log to secondary sink but do not break broadcast
                        Console.WriteLine($"[WebSocketLogBroadcaster] Send error: {ex.GetType().Name}");
                        if (_clients.TryRemove(clientId, out var removed))
                        {
                            try { removed.SendLock.Dispose(); } catch (ObjectDisposedException) { }
                            try { removed.Ws.Dispose(); } catch (ObjectDisposedException) { }
                        }
                    }
                });
            }
            else if (ws.State is WebSocketState.Closed or WebSocketState.Aborted)
            {
                // Cleanup dead clients
                if (_clients.TryRemove(clientId, out var removed))
                {
                    // A closed or aborted socket is removed here; one still closing is left to
                    // HandleClientAsync, which answers the close before it disposes the socket.
                    // HandleClientAsync will also try to remove and dispose it, and TryRemove
                    // there simply finds nothing.
                    removed.SendLock.Dispose();
                    removed.Ws.Dispose();
                }
            }
        }
    }

    private void LogInternal(string message)
    {
        if (_internalLogger != null)
        {
            _internalLogger(message);
        }
        else
        {
            Console.WriteLine(message);
        }
    }

    private async Task AcceptClientsAsync()
    {
        while (!_cts.Token.IsCancellationRequested)
        {
            try
            {
                var context = await _httpListener.GetContextAsync();

                // Each connection is handled on its own task so one slow handshake cannot hold up
                // accepting the next.
                _ = Task.Run(() => HandleClientAsync(context));
            }
            catch (HttpListenerException)
            {
                // Listener was stopped
                break;
            }
            catch (ObjectDisposedException)
            {
                // Listener was disposed
                break;
            }
        }
    }

    private async Task HandleClientAsync(HttpListenerContext context)
    {
        var clientId = Guid.NewGuid();
        // A request that is not a WebSocket upgrade is answered 400 and its connection closed.
        HttpListenerWebSocketContext wsContext;
        try
        {
            wsContext = await context.AcceptWebSocketAsync(null);
        }
        catch (WebSocketException)
        {
            context.Response.StatusCode = 400;
            context.Response.Close();
            return;
        }
        var ws = wsContext.WebSocket;
        SemaphoreSlim? sendLock = null;

        try
        {
            sendLock = new SemaphoreSlim(1, 1);
            // The client is registered before replay, so live broadcasts can reach it during
            // replay and arrive interleaved with history.
            _clients.TryAdd(clientId, (ws, sendLock));
            LogInternal($"[WebSocketLogBroadcaster] Client connected ({_clients.Count} total)");

            // Send recent logs to new client - snapshot to array first for thread-safe iteration
            var logSnapshot = _recentLogs.ToArray();
            foreach (var entry in logSnapshot)
            {
                if (ws.State != WebSocketState.Open)
                    break;

                var json = JsonSerializer.Serialize(entry, LogJsonContext.Default.LogEntry);
                var bytes = Encoding.UTF8.GetBytes(json);
                // Each replay send takes sendLock, like a live broadcast send to the same socket.
                await sendLock.WaitAsync();
                try
                {
                    await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                finally
                {
                    sendLock.Release();
                }
            }

            // Keep connection alive and handle close
            var buffer = new byte[1024];
            while (ws.State == WebSocketState.Open && !_cts.Token.IsCancellationRequested)
            {
                try
                {
                    // The received data is discarded. The loop exists only to see the close frame
                    // or a failure, and to end when the service stops.
                    var result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), _cts.Token);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "Client requested close", CancellationToken.None);
                        break;
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (WebSocketException)
                {
                    break;
                }
            }
        }
        catch (WebSocketException)
        {
            // Client disconnected
        }
        catch (Exception ex)
        {
            LogInternal($"[WebSocketLogBroadcaster] Unexpected client error: {ex.GetType().Name}: {ex.Message}");
        }
        finally
        {
            // Always remove from _clients, even if sendLock was null
            _clients.TryRemove(clientId, out _);
            // The lock is disposed while a broadcast task may still hold it. That task's release
            // is guarded for this.
            if (sendLock != null) sendLock.Dispose();
            ws.Dispose();
        }
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;
        // Stop cancels the token before _cts is disposed, and the accept loop leaves when the
        // stopped listener throws.
        Stop();
        _cts.Dispose();
        _httpListener.Close();
    }
}
