/*
 * Client-streaming writer that sends each item as a separate call, tagged with the request id and
 * a running part index. It then finishes with one call that passes the total part count and
 * returns the response. After a successful completion, the response goes into ResponseData and is
 * passed to OnCompleted. Transport exceptions are turned into faults by WcfUtils.TranslateFault.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.WCF.Communication
{
	public sealed class WcfRequestWriter<TRequest, TResponse>
		: RequestWriter<TRequest>
	{
		private readonly OperationData _data;
		private readonly Action<Guid, int, TRequest> _requestCall;
		private readonly Func<OperationData, int, TResponse> _responseCall;
		private readonly Func<OperationData, int, Task<TResponse>> _responseCallAsync;

		private int _partCount;

		public Guid RequestId => _data.RequestId;

		public TResponse ResponseData { get; private set; }

		public Boolean IsCompleted { get; private set; }

		public Action<TResponse> OnCompleted { get; set; }

		internal WcfRequestWriter(
			ClientCallContext context,
			Action<Guid, int, TRequest> requestCall,
			Func<OperationData, int, TResponse> responseCall,
			Func<OperationData, int, Task<TResponse>> responseCallAsync)
			: base(context)
		{
			// The request id is generated once per writer and shared by every part and by the
			// completing call.
			_data = new OperationData(context.OperationTimeout);

			_requestCall = requestCall;
			_responseCall = responseCall;
			_responseCallAsync = responseCallAsync;
		}

		public override void Write(TRequest data) =>
			Context.Client.Settings.CallHandler.Handle(WriteCore, data, CreateContextForStream());

		private void WriteCore(TRequest data)
		{
			if (IsCompleted)
			{
				throw new InvalidOperationException("Is already completed");
			}

			try
			{
				_requestCall(RequestId, _partCount, data);
			}
			catch (Exception ex)
			{
				throw WcfUtils.TranslateFault(Context, ex);
			}

			// The index advances only after a part is sent, so a failed Write leaves it unchanged.
			// Three successful writes send parts 0, 1 and 2 and leave a count of 3 for Complete.
			++_partCount;
		}

		/// <summary>
		/// Performs the same synchronous send as WriteCore and returns an already completed
		/// ValueTask.
		/// </summary>
		protected override ValueTask WriteCoreAsync(TRequest data)
		{
			if (IsCompleted)
			{
				throw new InvalidOperationException("Is already completed");
			}

			try
			{
				_requestCall(RequestId, _partCount, data);
			}
			catch (Exception ex)
			{
				throw WcfUtils.TranslateFault(Context, ex);
			}

			++_partCount;
			return default;
		}

		public override void Complete()
		{
			if (IsCompleted)
			{
				throw new InvalidOperationException("Is already completed");
			}

			try
			{
				ResponseData = _responseCall(_data, _partCount);
				// IsCompleted is set only after the response call succeeds, so a failed Complete
				// leaves the writer open. An exception from OnCompleted, however, comes after the
				// flag is already set.
				IsCompleted = true;
				OnCompleted?.Invoke(ResponseData);
			}
			catch (Exception ex)
			{
				throw WcfUtils.TranslateFault(Context, ex);
			}
		}

		public override async ValueTask CompleteAsync()
		{
			if (IsCompleted)
			{
				throw new InvalidOperationException("Is already completed");
			}

			try
			{
				ResponseData = await _responseCallAsync(_data, _partCount).ConfigureAwait(continueOnCapturedContext: false);
				IsCompleted = true;
				OnCompleted?.Invoke(ResponseData);
			}
			catch (Exception ex)
			{
				throw WcfUtils.TranslateFault(Context, ex);
			}
		}
	}
}
