/*
 * Implements the gRPC CallInvoker over named pipes. For each call, Start opens a fresh client
 * pipe, connects within 30 seconds and commits one transaction. That transaction holds the method
 * name, deadline and headers and, for unary and server-streaming calls, the serialized request and
 * the end of the request stream. A ClientCall then owns the connection: a background read loop
 * fills the response-headers task, a PayloadQueue of response messages and the final status and
 * trailers, and each call kind wraps these in the matching gRPC async call object. Cancellation,
 * an expired deadline, and disposal before the status arrives all go through Cancel, which tells
 * the server, ends the call as Cancelled and closes the pipe.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using SelroLia.DOCs.GRPC.NamedPipe.Buffers;
using SelroLia.DOCs.GRPC.NamedPipe.Internal;
using SelroLia.DOCs.GRPC.NamedPipe.Transport;

namespace SelroLia.DOCs.GRPC.NamedPipe
{
	/// <summary>
	/// gRPC calls to a NamedPipeServer: each call opens a connection of its own to the pipe.
	/// </summary>
	public sealed class NamedPipeClient : CallInvoker
	{
		/// <summary>
		/// How long a call waits for a free server instance of the pipe.
		/// </summary>
		private const int ConnectTimeout = 30000;

		private readonly string _serverName;
		private readonly string _pipeName;

		public NamedPipeClient(string serverName, string pipeName)
		{
			_serverName = serverName;
			_pipeName = pipeName;
		}

		public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
		{
			// Blocks the calling thread until the unary call ends. GetResult rethrows the
			// RpcException from ReadSingleAsync without wrapping it.
			return AsyncUnaryCall(method, host, options, request).ResponseAsync.GetAwaiter().GetResult();
		}

		public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
		{
			var call = Start(method, options, SerializationHelpers.Serialize(method.RequestMarshaller, request));
			// ReadSingleAsync waits for both the message and the end of the call, so the response
			// task completes only after the trailers have been read.
			return new AsyncUnaryCall<TResponse>(call.ReadSingleAsync(method.ResponseMarshaller), call.ResponseHeaders, call.GetStatus, call.GetTrailers, call.Dispose);
		}

		public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
		{
			var call = Start(method, options, SerializationHelpers.Serialize(method.RequestMarshaller, request));
			return new AsyncServerStreamingCall<TResponse>(call.CreateReader(method.ResponseMarshaller), call.ResponseHeaders, call.GetStatus, call.GetTrailers, call.Dispose);
		}

		public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
		{
			// Passing null leaves the request stream open after the init and headers; the request
			// messages go through the writer that CreateWriter returns.
			var call = Start(method, options, null);
			return new AsyncClientStreamingCall<TRequest, TResponse>(call.CreateWriter(method.RequestMarshaller), call.ReadSingleAsync(method.ResponseMarshaller),
				call.ResponseHeaders, call.GetStatus, call.GetTrailers, call.Dispose);
		}

		public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
		{
			var call = Start(method, options, null);
			return new AsyncDuplexStreamingCall<TRequest, TResponse>(call.CreateWriter(method.RequestMarshaller), call.CreateReader(method.ResponseMarshaller),
				call.ResponseHeaders, call.GetStatus, call.GetTrailers, call.Dispose);
		}

		/// <summary>
		/// Connects and sends the call's start: the method, deadline and headers and, for a call
		/// with a single request, that request and the end of the request stream.
		/// </summary>
		private ClientCall Start(IMethod method, CallOptions options, ArraySegment<byte>? request)
		{
			var pipe = new NamedPipeClientStream(_serverName, _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
			try
			{
				// A timeout or any other connect failure disposes the pipe and becomes an
				// Unavailable RpcException, so the caller sees a gRPC status instead of an IO
				// exception.
				pipe.Connect(ConnectTimeout);
			}
			catch (Exception e)
			{
				pipe.Dispose();
				throw new RpcException(new Status(StatusCode.Unavailable, "Failed to connect to the pipe " + _pipeName + ": " + e.Message));
			}

			var transport = new NamedPipeTransport(pipe);
			var write = transport.Write()
				.RequestInit(method.FullName, options.Deadline)
				.Headers(options.Headers);

			if (request != null)
			{
				write.Payload(request.Value).RequestStreamEnd();
			}

			// All start frames go out in one commit, so the server always reads RequestInit first.
			write.Commit();
			// The ClientCall, and with it the read loop, is created only after the start frames
			// are on the pipe.
			return new ClientCall(transport, options);
		}
	}

	/// <summary>
	/// The client side of one call: reads the response headers, messages and trailers.
	/// </summary>
	internal sealed class ClientCall
	{
		private readonly NamedPipeTransport _transport;
		private readonly PayloadQueue _responses = new PayloadQueue();
		/// <summary>
		/// Completes with the received headers, or with empty Metadata if a message or the end of
		/// the call comes first, so awaiting ResponseHeaders cannot outlast the call.
		/// </summary>
		private readonly TaskCompletionSource<Metadata> _headers = new TaskCompletionSource<Metadata>(TaskCreationOptions.RunContinuationsAsynchronously);
		/// <summary>
		/// Set by Finish; ReadSingleAsync waits on it so that _status and _trailers are filled
		/// before it reads them.
		/// </summary>
		private readonly TaskCompletionSource<bool> _finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		/// <summary>
		/// Linked to the caller's token, and also canceled by the deadline timer.
		/// </summary>
		private readonly CancellationTokenSource _cancellation;
		private readonly CancellationTokenRegistration _registration;
		/// <summary>
		/// Null while the call runs. It is set by a Trailers frame or by Finish, and GetStatus
		/// throws until then.
		/// </summary>
		private Status? _status;
		private Metadata _trailers;

		public ClientCall(NamedPipeTransport transport, CallOptions options)
		{
			_transport = transport;
			_cancellation = CancellationTokenSource.CreateLinkedTokenSource(options.CancellationToken);

			// DateTime.MaxValue means no deadline, as on the wire. For example, a deadline 2
			// seconds ahead arms a 2-second timer, and a deadline already past cancels at once.
			if (options.Deadline != null && options.Deadline.Value != DateTime.MaxValue)
			{
				var left = options.Deadline.Value.ToUniversalTime() - DateTime.UtcNow;
				_cancellation.CancelAfter(left > TimeSpan.Zero ? left : TimeSpan.Zero);
			}

			// If the token is already canceled, Register runs Cancel right here. The read loop
			// started next then finds the pipe disposed and ends.
			_registration = _cancellation.Token.Register(Cancel);
			Task.Run(ReadLoopAsync);
		}

		public Task<Metadata> ResponseHeaders => _headers.Task;

		public Status GetStatus() => _status ?? throw new InvalidOperationException("The call is not finished yet");

		public Metadata GetTrailers() => _trailers ?? throw new InvalidOperationException("The call is not finished yet");

		private async Task ReadLoopAsync()
		{
			try
			{
				// The loop stops as soon as a Trailers frame sets the status; later frames are not
				// read.
				while (_status == null)
				{
					// This read cannot be canceled on its own. The loop ends when Cancel disposes
					// the pipe, either as end of stream or as an exception caught below.
					var item = await _transport.ReadAsync(CancellationToken.None).ConfigureAwait(false);
					if (item == null)
						break;

					var message = item.Value.Message;
					switch (message.DataCase)
					{
						case DataOneofCase.Headers:
							_headers.TrySetResult(NamedPipeTransport.ToMetadata(message.Headers.Metadata));
							break;
						case DataOneofCase.PayloadInfo:
							// A message that arrives before any headers settles the headers as
							// empty, and TrySetResult ignores any headers that come later.
							_headers.TrySetResult(new Metadata());
							_responses.Add(item.Value.Payload);
							break;
						case DataOneofCase.Trailers:
							_trailers = NamedPipeTransport.ToMetadata(message.Trailers.Metadata);
							// A missing detail is replaced by an empty string.
							_status = new Status((StatusCode)message.Trailers.StatusCode, message.Trailers.StatusDetail ?? string.Empty);
							break;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// Runs on every exit. The Unavailable status is used only when no Trailers frame
				// arrived, for example when the pipe closes partway through the call.
				Finish(new Status(StatusCode.Unavailable, "The connection was closed"));
			}
		}

		private void Finish(Status status)
		{
			// Status and trailers are filled together under one lock, so the first finisher sets
			// both and later calls keep them.
			lock (_responses)
			{
				if (_status == null)
					_status = status;
				if (_trailers == null)
					_trailers = new Metadata();
			}

			_headers.TrySetResult(new Metadata());
			// A non-OK status makes readers throw an RpcException once the queued responses are
			// used up; an OK status just ends the stream.
			_responses.Complete(_status.Value.StatusCode == StatusCode.OK ? null : new RpcException(_status.Value, _trailers));
			_finished.TrySetResult(true);
		}

		private void Cancel()
		{
			// Nothing is sent once the server's trailers have been read.
			if (_status != null)
				return;

			try
			{
				// Sending the Cancel frame can fail on a broken pipe. The failure is ignored
				// because the call is ended locally in any case.
				_transport.Write().Cancel().Commit();
			}
			catch (Exception)
			{
			}

			Finish(new Status(StatusCode.Cancelled, "Call canceled by the client"));
			// Disposing the pipe ends the read loop.
			_transport.Dispose();
		}

		public async Task<TResponse> ReadSingleAsync<TResponse>(Marshaller<TResponse> marshaller)
		{
			// Takes the first message, or null if the stream ended without one, and then waits for
			// the trailers. For example, if the server sends NotFound trailers and no message,
			// TakeAsync throws that RpcException at once. If a message is queued first, the status
			// check below still reports the error before the missing-message check.
			var payload = await _responses.TakeAsync(CancellationToken.None).ConfigureAwait(false);
			await _finished.Task.ConfigureAwait(false);

			if (_status.Value.StatusCode != StatusCode.OK)
				throw new RpcException(_status.Value, _trailers);
			if (payload == null)
				throw new RpcException(new Status(StatusCode.Internal, "The response message is missing"), _trailers);

			return SerializationHelpers.Deserialize(marshaller, new ArraySegment<byte>(payload));
		}

		public IAsyncStreamReader<TResponse> CreateReader<TResponse>(Marshaller<TResponse> marshaller)
		{
			// No token is passed because cancellation reaches the reader through Cancel and
			// Finish, which complete the queue with a Cancelled error.
			return new StreamReaderImpl<TResponse>(_responses, marshaller, CancellationToken.None);
		}

		public IClientStreamWriter<TRequest> CreateWriter<TRequest>(Marshaller<TRequest> marshaller)
		{
			return new StreamWriterImpl<TRequest>(_transport, marshaller, _cancellation.Token);
		}

		public void Dispose()
		{
			// The registration is removed first, so a later cancellation of the caller's token
			// does not run Cancel. A call still running is canceled on the server too, while a
			// finished call only closes its pipe.
			_registration.Dispose();
			if (_status == null)
			{
				Cancel();
			}
			else
			{
				_transport.Dispose();
			}
		}
	}
}
