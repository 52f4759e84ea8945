using System.Threading;
using System.Threading.Tasks;

using Grpc.Core;

using SelroLia.DOCs.RPC.Data;

namespace SelroLia.DOCs.GRPC.Communication
{
	/// <summary>
	/// Поток с данными клиента и структурированными данными запроса
	/// </summary>
	internal sealed class RequestStream<TRequest> : MessageStream
	{
		private readonly IAsyncStreamReader<GrpcMessage<TRequest>> _requestStream;
		private TRequest _data;
		private bool _dataLoadComplete;
		private bool _requestStreamComplete;

		public RequestStream(IAsyncStreamReader<GrpcMessage<TRequest>> requestStream, CancellationToken cancellationToken)
			: base(cancellationToken)
		{
			_requestStream = requestStream;
		}

		/// <summary>
		/// The typed data arrives in the first client message along with its first bytes. The
		/// result is cached, so repeated calls do not advance the request stream.
		/// </summary>
		public async ValueTask<TRequest> GetDataAsync()
		{
			if (_dataLoadComplete)
				return _data;

			if (await _requestStream.MoveNext(CancellationToken).ConfigureAwait(false))
			{
				_data = _requestStream.Current.Data;
				ReadData(_requestStream.Current.Stream, CancellationToken);
			}
			else
			{
				_requestStreamComplete = true;
			}

			_dataLoadComplete = true;
			return _data;
		}

		public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			while (CanReadData(offset, count))
			{
				if (_requestStreamComplete)
					break;

				if (await _requestStream.MoveNext(cancellationToken).ConfigureAwait(false))
				{
					ReadData(_requestStream.Current.Stream, cancellationToken);
					// Reading before GetDataAsync takes the value from the first message so it
					// is not lost.
					if (!_dataLoadComplete)
					{
						_data = _requestStream.Current.Data;
						_dataLoadComplete = true;
					}
				}
				else
				{
					_dataLoadComplete = true;
					_requestStreamComplete = true;
				}
			}

			return ReadCore(buffer, offset, count);
		}
	}
}
