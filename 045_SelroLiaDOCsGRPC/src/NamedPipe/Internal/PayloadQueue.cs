using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using SelroLia.DOCs.GRPC.NamedPipe.Buffers;

namespace SelroLia.DOCs.GRPC.NamedPipe.Internal
{
	/// <summary>
	/// Payloads received for one direction of a call, handed out in order. Complete marks the end
	/// of the stream; an error given to Complete is thrown to the reader after the queued payloads.
	/// </summary>
	internal sealed class PayloadQueue
	{
		private readonly Queue<byte[]> _items = new Queue<byte[]>();
		private TaskCompletionSource<bool> _signal = NewSignal();
		private bool _completed;
		private Exception _error;

		private static TaskCompletionSource<bool> NewSignal() => new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

		public void Add(byte[] payload)
		{
			TaskCompletionSource<bool> signal;
			lock (_items)
			{
				if (_completed)
					return;
				_items.Enqueue(payload);
				signal = _signal;
			}
			signal.TrySetResult(true);
		}

		public void Complete(Exception error = null)
		{
			TaskCompletionSource<bool> signal;
			lock (_items)
			{
				if (_completed)
					return;
				_completed = true;
				_error = error;
				signal = _signal;
			}
			signal.TrySetResult(true);
		}

		/// <summary>
		/// The next payload, or null when the stream has ended.
		/// </summary>
		public async Task<byte[]> TakeAsync(CancellationToken cancellationToken)
		{
			while (true)
			{
				Task wait;
				lock (_items)
				{
					if (_items.Count > 0)
						return _items.Dequeue();
					if (_completed)
					{
						if (_error != null)
							throw _error;
						return null;
					}
					if (_signal.Task.IsCompleted)
						_signal = NewSignal();
					wait = _signal.Task;
				}

				if (cancellationToken.CanBeCanceled)
				{
					var canceled = new TaskCompletionSource<bool>();
					using (cancellationToken.Register(() => canceled.TrySetResult(true)))
					{
						if (await Task.WhenAny(wait, canceled.Task).ConfigureAwait(false) == canceled.Task)
							throw new RpcException(new Status(StatusCode.Cancelled, "Call canceled"));
					}
				}
				else
				{
					await wait.ConfigureAwait(false);
				}
			}
		}
	}

	/// <summary>
	/// Reads the messages of a PayloadQueue through the marshaller.
	/// </summary>
	internal sealed class StreamReaderImpl<T> : IAsyncStreamReader<T>
	{
		private readonly PayloadQueue _queue;
		private readonly Marshaller<T> _marshaller;
		private readonly CancellationToken _callToken;

		public StreamReaderImpl(PayloadQueue queue, Marshaller<T> marshaller, CancellationToken callToken)
		{
			_queue = queue;
			_marshaller = marshaller;
			_callToken = callToken;
		}

		public T Current { get; private set; }

		public async Task<bool> MoveNext(CancellationToken cancellationToken)
		{
			using (var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _callToken))
			{
				var payload = await _queue.TakeAsync(linked.Token).ConfigureAwait(false);
				if (payload == null)
					return false;

				Current = SerializationHelpers.Deserialize(_marshaller, new ArraySegment<byte>(payload));
				return true;
			}
		}
	}
}
