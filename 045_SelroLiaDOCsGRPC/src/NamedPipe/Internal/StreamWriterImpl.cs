/*
 * Writes messages of type T to a NamedPipeTransport for client, server and generic async stream
 * writers. Each message is serialized to a segment and committed as a payload. CompleteAsync
 * commits a request-stream-end marker the same way. Both methods return completed tasks once
 * Commit returns.
 */
using System.Threading;
using Grpc.Core;
using SelroLia.DOCs.GRPC.NamedPipe.Buffers;

namespace SelroLia.DOCs.GRPC.NamedPipe.Internal
{
	internal sealed class StreamWriterImpl<T> : IClientStreamWriter<T>, IAsyncStreamWriter<T>, IServerStreamWriter<T>
	{
		private readonly NamedPipeTransport _stream;
		private readonly Marshaller<T> _marshaller;
		private readonly CancellationToken _cancellationToken;


		public StreamWriterImpl(NamedPipeTransport stream, Marshaller<T> marshaller,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			_stream = stream;
			_marshaller = marshaller;
			_cancellationToken = cancellationToken;
		}

		public WriteOptions WriteOptions { get; set; }

		public System.Threading.Tasks.Task WriteAsync(T message)
		{
			// The token is checked once, before serializing. If it is already canceled, nothing is
			// written.
			if (_cancellationToken.IsCancellationRequested)
				return System.Threading.Tasks.Task.FromCanceled(_cancellationToken);

			var buffer = SerializationHelpers.Serialize(_marshaller, message);
			_stream.Write()
				.Payload(buffer)
				.Commit();

			return System.Threading.Tasks.Task.CompletedTask;
		}

		public System.Threading.Tasks.Task CompleteAsync()
		{
			// Ends the stream with a RequestStreamEnd write instead of a payload.
			_stream.Write()
				.RequestStreamEnd()
				.Commit();

			return System.Threading.Tasks.Task.CompletedTask;
		}
	}
}
