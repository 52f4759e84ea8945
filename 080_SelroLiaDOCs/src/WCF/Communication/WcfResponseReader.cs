/*
 * Response reader that collects parts delivered through AppendPart by index and hands them out in
 * order through MoveNext. MoveNext polls every 30 ms until the next part arrives, the end is
 * reached, the call is cancelled or the poll limit runs out. The total stays unknown until
 * Complete is called, so reading can only end after that. Locking _parts guards all shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Exceptions;

namespace SelroLia.DOCs.WCF.Communication
{
	public sealed class WcfResponseReader<TResponse>
		: ResponseReader<TResponse>, IWcfResponseReader
	{
		private readonly List<TransferData<TResponse>> _parts =
			new List<TransferData<TResponse>>();
		private readonly Int32 _timeoutTicks;

		/// <summary>
		/// -1 means the total is not yet known; Complete replaces it with zero or more.
		/// </summary>
		private Int32 _partCount = -1;
		private Int32 _currentPartIndex;

		private WcfClientCallback _callback;

		public Guid RequestId { get; }

		public Boolean IsLoaded
		{
			get
			{
				lock (_parts)
				{
					return _partCount == 0 ||
						(_partCount > 0 && _parts.Count == _partCount && _parts.All(p => p != null));
				}
			}
		}

		internal WcfResponseReader(ClientCallContext context, Guid requestId)
			: base(context)
		{
			RequestId = requestId;

			TimeSpan timeout = context.GetTimeout();
			// The timeout becomes a number of 30 ms polls: 60 seconds gives 60000 / 30 = 2000
			// polls. A zero, negative or infinite timeout gives Int32.MaxValue polls. Only the
			// sleeps are counted, not the time spent elsewhere.
			_timeoutTicks = timeout.Ticks > 0 && timeout != TimeSpan.MaxValue
				? (Int32)timeout.TotalMilliseconds / 30
				: Int32.MaxValue;
		}

		/// <summary>
		/// If SetCallback was called, the finalizer unregisters this reader from the callback by
		/// its request id.
		/// </summary>
		~WcfResponseReader()
		{
			if (_callback != null)
			{
				_callback.RemoveImmediateReader(RequestId);
			}
		}
		public override Boolean MoveNext() =>
			Context.Client.Settings.CallHandler.Handle(MoveNextCore, CreateContextForStream());

		private Boolean MoveNextCore()
		{
			Int32 tiks = 0;
			CancellationToken token;

			do
			{
				token = Context.CancellationToken;
				// The token is read again on every poll, so cancellation is noticed within about
				// 30 ms.
				token.ThrowIfCancellationRequested();

				if (tiks >= _timeoutTicks)
				{
					throw ExceptionCreator.Timeout(Context, (Context.Client as IWcfClient)?.Endpoint.Address.ToString());
				}

				if (GetCurrentData(out Boolean result))
				{
					return result;
				}

				++tiks;
				Thread.Sleep(30);
			}
			while (true);
		}

		private Boolean GetCurrentData(out Boolean result)
		{
			lock (_parts)
			{
				// Example: with a count of 2 and parts [A, null], the first call returns A, and
				// later calls wait until index 1 is filled. After B arrives, the index equals the
				// count and reading ends. A missing part at the current index blocks reading even
				// if later parts have already arrived.
				if (_partCount == 0 || _partCount == _currentPartIndex)
				{
					Current = default(TResponse);
					result = false;
					return true; // нет частей - прерываемся
				}

				if (_parts.Count > _currentPartIndex)
				{
					TransferData<TResponse> part = _parts[_currentPartIndex];
					if (part != null)
					{
						++_currentPartIndex;
						Current = part.Data;

						result = true; // получены данные часть данных - прерываемся
						return true;
					}
				}
			}

			result = false;
			return false; // ждем дальше
		}

		protected override async ValueTask<Boolean> MoveNextCoreAsync()
		{
			Int32 tiks = 0;

			do
			{
				Context.CancellationToken.ThrowIfCancellationRequested();

				if (tiks >= _timeoutTicks)
				{
					throw ExceptionCreator.Timeout(Context, (Context.Client as IWcfClient)?.Endpoint.Address.ToString());
				}

				if (GetCurrentData(out Boolean result))
				{
					return result;
				}

				++tiks;
				await Task.Delay(30).ConfigureAwait(continueOnCapturedContext: false);
			}
			while (true);
		}

		public void AppendPart<T>(Int32 partIndex, T response)
		{
			lock (_parts)
			{
				// Pads with nulls up to the index so that parts can arrive out of order; a
				// repeated index overwrites the earlier part.
				while (_parts.Count <= partIndex)
				{
					_parts.Add(null);
				}

				_parts[partIndex] = new TransferData<TResponse>(response);
			}
		}

		public void Complete(Int32 partCount)
		{
			lock (_parts)
			{
				// A negative count is treated as zero parts, which ends reading at once.
				_partCount = partCount > -1 ? partCount : 0;
			}
		}

		public void SetCallback(WcfClientCallback callback) => _callback = callback;
	}
}
