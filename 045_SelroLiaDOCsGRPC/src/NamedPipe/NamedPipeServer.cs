/*
 * Hosts gRPC services on a named pipe. ListenAsync keeps one pipe instance waiting; each accepted
 * connection takes a slot from a semaphore and is served by a ServerConnection on its own task.
 * ServeAsync reads the first frame, which must be RequestInit, starts the connection's read loop
 * and looks up the handler that the Binder registered for that method name. RunAsync waits for the
 * request headers, gives the service a NamedPipeCallContext and then tries to end the call with a
 * Trailers frame, whether the handler returns or throws. Kill stops the listener and cancels every
 * tracked call; when a call ends, its connection is removed, closed and its slot released.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
	/// gRPC server on a named pipe of this machine. Services are bound through ServiceBinder; each
	/// call comes on a connection of its own (at most maxConnections at once), starting with the
	/// RequestInit of the method it calls.
	/// </summary>
	public sealed class NamedPipeServer : IDisposable
	{
		private readonly string _pipeName;
		/// <summary>
		/// Counts calls being served. A maxConnections of 0 or less means no limit; for example,
		/// maxConnections 2 allows 3 calls at once.
		/// </summary>
		private readonly SemaphoreSlim _freeConnections;
		/// <summary>
		/// Keyed by the method's full name; binding the same name again replaces the earlier
		/// handler.
		/// </summary>
		private readonly Dictionary<string, Func<ServerConnection, Task>> _methods = new Dictionary<string, Func<ServerConnection, Task>>();
		/// <summary>
		/// Only the keys are used; they let Kill reach every live call.
		/// </summary>
		private readonly ConcurrentDictionary<ServerConnection, bool> _connections = new ConcurrentDictionary<ServerConnection, bool>();
		private readonly CancellationTokenSource _shutdown = new CancellationTokenSource();
		/// <summary>
		/// The instance currently waiting for a client; Kill disposes it so that
		/// WaitForConnectionAsync stops.
		/// </summary>
		private NamedPipeServerStream _listening;
		private bool _started;

		public NamedPipeServer(string pipeName, int maxConnections)
		{
			_pipeName = pipeName;
			// maxConnections counts pipe instances (clients); here every call has a connection of its
			// own and a client's feedback and notification calls stay open for its session, so one
			// client with one instance needs a connection for each of them and one for its calls.
			_freeConnections = new SemaphoreSlim(maxConnections > 0 ? maxConnections + 1 : int.MaxValue);
			ServiceBinder = new Binder(this);
		}

		public ServiceBinderBase ServiceBinder { get; }

		public void Start()
		{
			// A server can be started only once.
			if (_started)
				throw new InvalidOperationException("The server is already started");

			_started = true;
			Task.Run(ListenAsync);
		}

		/// <summary>
		/// Stops listening and breaks every running call.
		/// </summary>
		public void Kill()
		{
			if (_shutdown.IsCancellationRequested)
				return;

			_shutdown.Cancel();
			// Kill runs only once, because the shutdown token stays canceled afterwards.
			_listening?.Dispose();

			foreach (var connection in _connections.Keys)
			{
				connection.Abort();
			}
		}

		public void Dispose()
		{
			Kill();
		}

		private async Task ListenAsync()
		{
			while (!_shutdown.IsCancellationRequested)
			{
				NamedPipeServerStream pipe = null;
				try
				{
					// Not limited to maxConnections instances: a client that connects while all are
					// busy waits here for a free one (on Unix the busy pipe's socket closes with the
					// last instance, and a client waiting on it is reset).
					pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
					_listening = pipe;
					await pipe.WaitForConnectionAsync(_shutdown.Token).ConfigureAwait(false);
					// The connection is accepted before a slot is taken. A client that connects
					// while all slots are busy stays connected, but its frames are not read until
					// a call ends and frees a slot.
					await _freeConnections.WaitAsync(_shutdown.Token).ConfigureAwait(false);
				}
				catch (Exception) when (_shutdown.IsCancellationRequested)
				{
					// During shutdown any exception ends the listener.
					pipe?.Dispose();
					return;
				}
				catch (Exception)
				{
					// A broken connect: retry.
					pipe?.Dispose();
					// The short pause keeps repeated connect failures from spinning the loop.
					await Task.Delay(10).ConfigureAwait(false);
					continue;
				}

				// The call's token is linked to shutdown, so Kill also cancels calls that are not
				// in the dictionary yet.
				var connection = new ServerConnection(new NamedPipeTransport(pipe), _shutdown.Token);
				_connections[connection] = true;
				// Not awaited, so the next pipe instance is created while this call runs.
				_ = Task.Run(() => ServeAsync(connection));
			}
		}

		private async Task ServeAsync(ServerConnection connection)
		{
			try
			{
				var first = await connection.Transport.ReadAsync(connection.CancellationToken).ConfigureAwait(false);
				// A connection that closes, or opens with any frame other than RequestInit, is
				// dropped without a reply; the finally block still frees its slot.
				if (first == null || first.Value.Message.DataCase != DataOneofCase.RequestInit)
					return;

				var init = first.Value.Message.RequestInit;
				// Starting the connection sets the deadline and begins reading request frames
				// before the method is looked up.
				connection.Start(init);

				if (!_methods.TryGetValue(init.MethodFullName, out var handler))
				{
					// Null trailers become an empty entry list on the wire.
					connection.Finish(new Status(StatusCode.Unimplemented, "Method not found: " + init.MethodFullName), null);
					return;
				}

				await handler(connection).ConfigureAwait(false);
			}
			catch (Exception)
			{
				// The connection broke; there is no one left to tell.
			}
			finally
			{
				// Runs for every connection that took a slot: it is untracked, its pipe is closed
				// and its slot is released.
				_connections.TryRemove(connection, out _);
				connection.Transport.Dispose();
				_freeConnections.Release();
			}
		}

		private void Add(string fullName, Func<ServerConnection, Task> handler)
		{
			lock (_methods)
			{
				_methods[fullName] = handler;
			}
		}

		#region Binder

		private sealed class Binder : ServiceBinderBase
		{
			private readonly NamedPipeServer _server;

			public Binder(NamedPipeServer server)
			{
				_server = server;
			}

			public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse> handler)
			{
				// The unary client sends its request followed by a stream end, so one read gets
				// the request. The response payload is committed before RunAsync writes the
				// trailers.
				_server.Add(method.FullName, connection => connection.RunAsync(method, async context =>
				{
					var request = await connection.ReadRequestAsync(method.RequestMarshaller).ConfigureAwait(false);
					var response = await handler(request, context).ConfigureAwait(false);
					connection.WriteResponse(method.ResponseMarshaller, response);
				}));
			}

			public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ClientStreamingServerMethod<TRequest, TResponse> handler)
			{
				// The handler reads the request stream itself and returns one response, which is
				// written before the trailers.
				_server.Add(method.FullName, connection => connection.RunAsync(method, async context =>
				{
					var response = await handler(connection.CreateReader(method.RequestMarshaller), context).ConfigureAwait(false);
					connection.WriteResponse(method.ResponseMarshaller, response);
				}));
			}

			public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ServerStreamingServerMethod<TRequest, TResponse> handler)
			{
				// Reads the single request, then lets the handler write any number of responses
				// through the writer.
				_server.Add(method.FullName, connection => connection.RunAsync(method, async context =>
				{
					var request = await connection.ReadRequestAsync(method.RequestMarshaller).ConfigureAwait(false);
					await handler(request, connection.CreateWriter(method.ResponseMarshaller), context).ConfigureAwait(false);
				}));
			}

			public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, DuplexStreamingServerMethod<TRequest, TResponse> handler)
			{
				// The handler's own task is passed on, because reading and writing both happen
				// inside the handler.
				_server.Add(method.FullName, connection => connection.RunAsync(method, context =>
					handler(connection.CreateReader(method.RequestMarshaller), connection.CreateWriter(method.ResponseMarshaller), context)));
			}
		}

		#endregion
	}

	/// <summary>
	/// The server side of one call: reads the request messages into a queue, runs the handler and
	/// ends the call with the trailers (the handler's status, or the error it threw).
	/// </summary>
	internal sealed class ServerConnection
	{
		/// <summary>
		/// Canceled by the deadline, by a Cancel frame from the client, by server shutdown or by
		/// the end of the read loop.
		/// </summary>
		private readonly CancellationTokenSource _callCancellation;
		private readonly PayloadQueue _requests = new PayloadQueue();
		/// <summary>
		/// Released by the first Headers or payload frame, or when the read loop ends. RunAsync
		/// waits on it so that RequestHeaders is filled before the handler sees the context.
		/// </summary>
		private readonly TaskCompletionSource<bool> _headersRead = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

		public ServerConnection(NamedPipeTransport transport, CancellationToken shutdown)
		{
			Transport = transport;
			_callCancellation = CancellationTokenSource.CreateLinkedTokenSource(shutdown);
		}

		public NamedPipeTransport Transport { get; }
		public CancellationToken CancellationToken => _callCancellation.Token;
		public string Method { get; private set; }
		/// <summary>
		/// DateTime.MaxValue means no deadline, matching the 0 ticks sent on the wire.
		/// </summary>
		public DateTime Deadline { get; private set; } = DateTime.MaxValue;
		public Metadata RequestHeaders { get; private set; } = new Metadata();

		public void Start(RequestInit init)
		{
			Method = init.MethodFullName;
			// For example, ticks for a moment 5 seconds ahead arm a 5-second timer, and a deadline
			// already past cancels the call at once.
			if (init.DeadlineTicks != 0)
			{
				Deadline = new DateTime(init.DeadlineTicks, DateTimeKind.Utc);
				var left = Deadline - DateTime.UtcNow;
				_callCancellation.CancelAfter(left > TimeSpan.Zero ? left : TimeSpan.Zero);
			}

			// The read loop starts here because ServeAsync has already consumed the RequestInit
			// frame.
			Task.Run(ReadLoopAsync);
		}

		private async Task ReadLoopAsync()
		{
			try
			{
				while (true)
				{
					// Not cancellable on its own; the loop ends when the pipe closes, at the
					// latest when ServeAsync disposes the transport.
					var item = await Transport.ReadAsync(CancellationToken.None).ConfigureAwait(false);
					if (item == null)
						break;

					var message = item.Value.Message;
					switch (message.DataCase)
					{
						case DataOneofCase.Headers:
							RequestHeaders = NamedPipeTransport.ToMetadata(message.Headers.Metadata);
							_headersRead.TrySetResult(true);
							break;
						case DataOneofCase.PayloadInfo:
							_headersRead.TrySetResult(true);
							_requests.Add(item.Value.Payload);
							break;
						// StreamEnd completes the request queue so readers see the end of the
						// stream; Cancel cancels the call's token.
						case DataOneofCase.RequestControl:
							if (message.RequestControl == RequestControl.Cancel)
								_callCancellation.Cancel();
							else if (message.RequestControl == RequestControl.StreamEnd)
								_requests.Complete();
							break;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// The client is gone: nothing more will come, and the call cannot go on.
				_headersRead.TrySetResult(true);
				_requests.Complete();
				Abort();
			}
		}

		/// <summary>
		/// Used by Kill and by the end of the read loop; an ObjectDisposedException from Cancel is
		/// ignored.
		/// </summary>
		public void Abort()
		{
			try
			{
				_callCancellation.Cancel();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		public async Task<TRequest> ReadRequestAsync<TRequest>(Marshaller<TRequest> marshaller)
		{
			// A canceled call makes the wait throw a Cancelled RpcException. A null payload means
			// StreamEnd came before any message.
			var payload = await _requests.TakeAsync(CancellationToken).ConfigureAwait(false);
			if (payload == null)
				throw new RpcException(new Status(StatusCode.Internal, "The request message is missing"));
			return SerializationHelpers.Deserialize(marshaller, new ArraySegment<byte>(payload));
		}

		public IAsyncStreamReader<TRequest> CreateReader<TRequest>(Marshaller<TRequest> marshaller)
		{
			return new StreamReaderImpl<TRequest>(_requests, marshaller, CancellationToken);
		}

		public IServerStreamWriter<TResponse> CreateWriter<TResponse>(Marshaller<TResponse> marshaller)
		{
			return new StreamWriterImpl<TResponse>(Transport, marshaller, CancellationToken);
		}

		public void WriteResponse<TResponse>(Marshaller<TResponse> marshaller, TResponse response)
		{
			// Each response goes out as a single payload frame in a commit of its own.
			Transport.Write().Payload(SerializationHelpers.Serialize(marshaller, response)).Commit();
		}

		public async Task RunAsync<TRequest, TResponse>(Method<TRequest, TResponse> method, Func<ServerCallContext, Task> call)
		{
			await _headersRead.Task.ConfigureAwait(false);
			var context = new NamedPipeCallContext(this);

			try
			{
				await call(context).ConfigureAwait(false);
				// The status and trailers the handler set on the context are used; the status is
				// OK unless the handler changed it.
				Finish(context.Status, context.ResponseTrailers);
			}
			catch (RpcException e)
			{
				var trailers = context.ResponseTrailers;
				// The exception's trailers are added after any the handler already set on the
				// context.
				foreach (var entry in e.Trailers)
				{
					trailers.Add(entry);
				}
				Finish(e.Status, trailers);
			}
			catch (Exception e)
			{
				// Any other exception becomes Cancelled if the call's token was already canceled,
				// by deadline, client cancel, shutdown or a closed pipe, and Unknown otherwise,
				// with the message appended.
				Finish(new Status(CancellationToken.IsCancellationRequested ? StatusCode.Cancelled : StatusCode.Unknown, "Exception was thrown by handler. " + e.Message), context.ResponseTrailers);
			}
		}

		public void Finish(Status status, Metadata trailers)
		{
			try
			{
				// A failed write means the client has already gone, so the failure is ignored.
				Transport.Write().Trailers(status.StatusCode, status.Detail, trailers).Commit();
			}
			catch (Exception)
			{
				// The client has gone already.
			}
		}
	}

	/// <summary>
	/// Call context handed to the service handlers of a named-pipe call.
	/// </summary>
	internal sealed class NamedPipeCallContext : ServerCallContext
	{
		private readonly ServerConnection _connection;
		private readonly Metadata _responseTrailers = new Metadata();
		private Status _status = Status.DefaultSuccess;

		public NamedPipeCallContext(ServerConnection connection)
		{
			_connection = connection;
		}

		protected override string MethodCore => _connection.Method;
		protected override string HostCore => ".";
		protected override string PeerCore => "pipe";
		protected override DateTime DeadlineCore => _connection.Deadline;
		protected override Metadata RequestHeadersCore => _connection.RequestHeaders;
		protected override CancellationToken CancellationTokenCore => _connection.CancellationToken;
		protected override Metadata ResponseTrailersCore => _responseTrailers;

		protected override Status StatusCore
		{
			get => _status;
			set => _status = value;
		}

		protected override WriteOptions WriteOptionsCore { get; set; }

		/// <summary>
		/// A new AuthContext with no peer identity and no properties is returned on each read.
		/// </summary>
		protected override AuthContext AuthContextCore => new AuthContext(null, new Dictionary<string, List<AuthProperty>>());

		protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions options)
		{
			// Context propagation is not supported and throws.
			throw new NotSupportedException();
		}

		protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders)
		{
			// Headers are written at once in a commit of their own. If a response payload went
			// first, the client has already settled on empty headers and ignores these.
			_connection.Transport.Write().Headers(responseHeaders).Commit();
			return Task.CompletedTask;
		}
	}
}
