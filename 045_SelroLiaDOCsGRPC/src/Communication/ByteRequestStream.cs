/*
 * Feeds a readable byte stream from a gRPC client-streaming request. ReadAsync pulls the next
 * message while the base MessageStream's CanReadData allows it, passes each message's byte segment
 * to ReadData, and then fills the caller's buffer through ReadCore.
 */
using System;

using Grpc.Core;

using SelroLia.DOCs.RPC.Data;

namespace SelroLia.DOCs.GRPC.Communication
{
	/// <summary>
	/// Поток с данными клиента
	/// </summary>
	internal sealed class ByteRequestStream : MessageStream
	{
		private readonly IAsyncStreamReader<ParametersWrapper<ArraySegment<byte>>> _requestStream;
		private bool _requestStreamComplete;

		public ByteRequestStream(IAsyncStreamReader<ParametersWrapper<ArraySegment<byte>>> requestStream)
		{
			_requestStream = requestStream;
		}

		public override async System.Threading.Tasks.Task<int> ReadAsync(byte[] buffer, int offset, int count,
			System.Threading.CancellationToken cancellationToken)
		{
			while (CanReadData(offset, count))
			{
				if (_requestStreamComplete)
				{
					break;
				}

				if (await _requestStream.MoveNext(cancellationToken).ConfigureAwait(false))
				{
					ReadData(_requestStream.Current.Item1, cancellationToken);
				}
				else
				{
					// Remembered so that later reads stop calling MoveNext on a reader that has
					// already ended.
					_requestStreamComplete = true;
				}
			}

			return ReadCore(buffer, offset, count);
		}
	}
}
