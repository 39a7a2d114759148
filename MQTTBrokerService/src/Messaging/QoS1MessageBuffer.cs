using MQTTnet;
namespace MQTTBrokerService.Messaging;
/// <summary>
/// Bounded overflow queue for cloud-bound PUBLISH messages. 
/// </summary>
public sealed class QoS1MessageBuffer
{
    private readonly int _maxMessages;
    private readonly Queue<MqttApplicationMessage> _buffer = new();
    private readonly object _lock = new();
    private int _droppedMessageCount = 0;

    public QoS1MessageBuffer(int maxMessages)
    {
        _maxMessages = maxMessages;
    }

    public int Count
    {
        get
        {
            lock (_lock)
            {
                return _buffer.Count;
            }
        }
    }
    public int MaxMessages   => _maxMessages;


    /// <summary>
    /// Enqueue a cloud-bound message. Drops the new message on overflow (oldest preserved) and counts the drop.
    /// </summary>
    public EnqueueResult Enqueue(MqttApplicationMessage message)
    {
        lock (_lock)
        {
            // The capacity check keeps the queue at or below the maximum; a maximum of zero or
            // less buffers nothing and counts every message as dropped.
            if (_buffer.Count < _maxMessages)
            {
                _buffer.Enqueue(message);
                return new EnqueueResult(Buffered: true, CurrentCount: _buffer.Count, TotalDropped: _droppedMessageCount);
            }

            // The new message is rejected and the older queued ones are kept; the counter is read
            // and reset with Interlocked in FlushAsync.
            var totalDropped = Interlocked.Increment(ref _droppedMessageCount);
            return new EnqueueResult(Buffered: false, CurrentCount: _buffer.Count, TotalDropped: totalDropped);
        }
    }


    /// <summary>
    /// Drain the buffer by forwarding each message via <paramref name="publishAsync"/>.
    /// On the first failed publish, stops and lets the caller handle the disconnect; remaining
    /// messages stay in the buffer. The dropped counter is reset and reported in the result.
    /// </summary>
    public async Task<FlushResult> FlushAsync(Func<MqttApplicationMessage, CancellationToken, Task<bool>> publishAsync, CancellationToken stop)
    {
        // The count is only a snapshot to skip the work and the drop reset when empty; the loop
        // below re-checks under the lock on every pass.
        int initialCount;
        lock (_lock)
        {
            initialCount = _buffer.Count;
        }

        if (initialCount == 0)
        {
            // The drop counter is not reset on this path, so drops stay counted until a flush
            // finds at least one message.
            return new FlushResult(SentCount: 0, FailedCount: 0, DroppedWhileDisconnected: 0, RemainingInBuffer: 0);
        }

        var sent = 0;
        var failed = 0;
        while (!stop.IsCancellationRequested)
        {
            MqttApplicationMessage next;
            lock (_lock)
            {
                if (_buffer.Count == 0)
                {
                    break;
                }

                // Peek rather than Dequeue, so a message leaves the queue only after a successful
                // publish and a failure keeps it first in line.
                next = _buffer.Peek();
            }

            try
            {
                // The lock is not held across the await; messages enqueued during the flush are
                // drained in the same loop.
                var ok = await publishAsync(next, stop);
                if (ok)
                {
                    lock (_lock)
                    {
                        _buffer.Dequeue();
                    }
                    sent++;
                }
                else
                {
                    failed++;
                    break;
                }
            }
            catch
            {
                // A thrown exception, including cancellation, is counted like a false result and
                // ends the flush with the message still queued.
                failed++;
                break;
            }
        }

        // Resets the counter even when the flush stopped early, so each drop is reported once.
        var dropped = Interlocked.Exchange(ref _droppedMessageCount, 0);
        int remaining;
        lock (_lock)
        {
            remaining = _buffer.Count;
        }

        return new FlushResult(
            SentCount: sent,
            FailedCount: failed,
            DroppedWhileDisconnected: dropped,
            RemainingInBuffer: remaining);
    }


    /// <summary>
    /// Values produced while draining the buffer to the cloud.
    /// </summary>
    public record FlushResult(int SentCount, int FailedCount, int DroppedWhileDisconnected, int RemainingInBuffer);

    /// <summary>
    /// Outcome of buffering a cloud-bound PUBLISH locally instead of forwarding it.
    /// </summary>
    public record EnqueueResult(bool Buffered, int CurrentCount, int TotalDropped);
}
