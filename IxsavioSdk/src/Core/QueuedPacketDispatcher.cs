/*
 * Buffers device packets and hands them on in timed batches. Callers enqueue packets, and Start
 * makes a timer call DispatchQueue every interval milliseconds. Each tick drains a batch, sized by
 * the backlog, into one IxsavioDeviceData and passes it to DispatchAction. Enqueueing and draining
 * share _queueLocker, so ticks and enqueues never interleave.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Ixsavio.Sdk.Core.Protocol;
using Serilog;

namespace Ixsavio.Sdk.Core
{
	public class QueuedPacketDispatcher : IPacketDispatcher
	{
		private readonly ConcurrentQueue<IDeviceData> _packetQueue;

		private readonly TimerCallback _dispatchCallBack;
		private readonly int _dispatchInterval;
		private readonly int _lowerThreshold;

		private readonly int _maximumDispatchAmount;
		private readonly int _minimumDispatchAmount;
		private readonly object _queueLocker;
		private readonly int _upperThreshold;
		private Timer _dispatchTimer;

		public QueuedPacketDispatcher(double interval, int minimum, int maximum, int lowerThreshold, int upperThreshold)
		{
			// Fractional intervals round up, so 0.5 becomes 1 ms. A result of zero or less is
			// rejected.
			_dispatchInterval = (int)Math.Ceiling(interval);

			if (_dispatchInterval >= int.MaxValue || _dispatchInterval <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(interval));
			}

			_packetQueue = new ConcurrentQueue<IDeviceData>();
			_minimumDispatchAmount = minimum;
			_maximumDispatchAmount = maximum;
			_lowerThreshold = lowerThreshold;
			_upperThreshold = upperThreshold;
			_queueLocker = new object();

			_dispatchCallBack = DispatchQueue;
		}

		public Action<IDeviceData> DispatchAction { get; set; }

		public void EnqueueForDispatch(IDeviceData deviceData)
		{
			lock (_queueLocker)
			{
				_packetQueue.Enqueue(deviceData);
			}
		}

		public void Start()
		{
			if (_dispatchTimer == null)
			{
				// A due time of 0 fires the first tick at once. A second Start while the timer
				// runs does nothing.
				_dispatchTimer = new Timer(_dispatchCallBack, null, 0, _dispatchInterval);
			}
		}

		public void Stop()
		{
			if (_dispatchTimer != null)
			{
				_dispatchTimer.Dispose();

				_dispatchTimer = null;
			}
		}

		private void DispatchQueue(object state)
		{
			lock (_queueLocker)
			{
				if (Log.IsEnabled(Serilog.Events.LogEventLevel.Verbose))
				{
					Log.Verbose(string.Format(Strings.Log_Template_QueueDispatch_Enter, GetType().Name, nameof(DispatchQueue), DateTime.Now, Thread.CurrentThread.ManagedThreadId));
				}

				// If the backlog is below the minimum, nothing is drained and the packets wait for
				// later ticks.
				if (_packetQueue.Count >= _minimumDispatchAmount)
				{
					int amountToDrain = _minimumDispatchAmount;

					// With minimum 10, maximum 50, lower 3 and upper 200, a count of 25 drains 10.
					// A count of 45 drains 50 (45/10=4 > 3), and 250 drains 150.
					if (_packetQueue.Count / _minimumDispatchAmount > _lowerThreshold)
					{
						amountToDrain = _maximumDispatchAmount;
					}

					if (_packetQueue.Count > _upperThreshold)
					{
						amountToDrain = _maximumDispatchAmount * 3;
					}

					if (Log.IsEnabled(Serilog.Events.LogEventLevel.Verbose))
					{
						Log.Verbose(string.Format(Strings.Log_Template_QueueDispatch_Dequeue, GetType().Name, nameof(DispatchQueue), _packetQueue.Count, amountToDrain));
					}

					int packetsDrained;
					var drainedPackets = new IxsavioDeviceData();

					for (packetsDrained = 0; packetsDrained < amountToDrain; packetsDrained++)
					{
						// The loop runs amountToDrain times even if the queue empties. Failed
						// dequeues give null and are skipped, so the batch may be smaller than
						// amountToDrain.
						_packetQueue.TryDequeue(out var packet);
						if (packet != null)
						{
							drainedPackets.Add(packet);
						}
					}

					// The callback runs inside the lock, so enqueues wait until it returns.
					DispatchAction?.Invoke(drainedPackets);

					if (Log.IsEnabled(Serilog.Events.LogEventLevel.Verbose))
					{
						Log.Verbose(string.Format(Strings.Log_Template_QueueDispatch_Exit, GetType().Name, nameof(DispatchQueue), DateTime.Now, Thread.CurrentThread.ManagedThreadId));
					}
				}
			}
		}
	}
}
