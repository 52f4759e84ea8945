/*
 * Adapts gRPC client streaming calls to the library's ResponseReader, StreamingCall and
 * INotifyArgs abstractions. Each reader pulls one message per MoveNextCoreAsync from a gRPC
 * response stream and unwraps ParametersWrapper payloads where the wire type is wrapped. At end of
 * stream a reader clears Current and hands the finished call to the GrpcClientEnvelope, and it
 * rethrows any RpcException as the fault GrpcUtils.TranslateFault builds from the call context.
 * The client-streaming call classes read their single response only once the request writer holds
 * a call. NotifyBaseArgs runs a throttled receive loop over a server stream, raising a callback
 * per message and recreating the call after an error or an unfinished end.
 */
using Grpc.Core;
using System;
using System.Buffers;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Communication
{
	/// <summary>
	/// Reads a duplex call whose response type is not wrapped; the call is created before this
	/// reader exists and is owned by it, so Dispose disposes it.
	/// </summary>
	public sealed class GrpcDuplexStreamingResponseReader<TRequest, TResponse> : ResponseReader<TResponse>
	{
		private readonly AsyncDuplexStreamingCall<ParametersWrapper<TRequest>, TResponse> _call;
		private readonly GrpcClientEnvelope _envelope;

		public GrpcDuplexStreamingResponseReader
		(
			ClientCallContext context,
			GrpcClientEnvelope envelope,
			AsyncDuplexStreamingCall<ParametersWrapper<TRequest>, TResponse> call
		)
			: base(context)
		{
			_call = call;
			_envelope = envelope;
		}

		protected override async ValueTask<bool> MoveNextCoreAsync()
		{
			try
			{
				bool result = await _call.ResponseStream.MoveNext(Context.CancellationToken).ConfigureAwait(false);
				// Checked after the read as well, so a cancellation that lands while MoveNext
				// completes throws instead of yielding the message just read.
				Context.CancellationToken.ThrowIfCancellationRequested();

				if (result)
				{
					Current = _call.ResponseStream.Current;
				}
				else
				{
					// Resetting Current keeps the last message from being returned after the
					// stream has ended, and the envelope then receives the finished call.
					Current = default(TResponse);
					_envelope.Complete(_call);
				}

				return result;
			}
			catch (RpcException e)
			{
				throw GrpcUtils.TranslateFault(Context, e, false);
			}
		}

		public override void Dispose()
		{
			// The gRPC call is disposed before the base reader so the underlying stream is
			// released first.
			_call.Dispose();
			base.Dispose();
		}
	}

	/// <summary>
	/// The duplex call is owned by the request writer and fetched from it on every move; until the
	/// writer has created it, each read fails with InvalidOperationException.
	/// </summary>
	public sealed class GrpcDuplexStreamingResponseWrapperReader<TRequest, TResponse> : ResponseReader<TResponse>
	{
		private readonly GrpcDuplexStreamingRequestWrapperWriter<TRequest, TResponse> _request;
		private readonly GrpcClientEnvelope _envelope;

		public GrpcDuplexStreamingResponseWrapperReader
		(
			ClientCallContext context,
			GrpcClientEnvelope envelope,
			GrpcDuplexStreamingRequestWrapperWriter<TRequest, TResponse> request
		)
			: base(context)
		{
			_envelope = envelope;
			_request = request;
		}

		protected override async ValueTask<bool> MoveNextCoreAsync()
		{
			AsyncDuplexStreamingCall<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>> call = _request.Call ?? throw new InvalidOperationException("Writer.CompleteAsync not called");
			try
			{
				bool result = await call.ResponseStream.MoveNext(Context.CancellationToken).ConfigureAwait(false);
				Context.CancellationToken.ThrowIfCancellationRequested();

				if (result)
				{
					// Response messages travel wrapped; Item1 is the caller's payload.
					Current = call.ResponseStream.Current.Item1;
				}
				else
				{
					Current = default(TResponse);
					_envelope.Complete(call);
				}

				return result;
			}
			catch (RpcException e)
			{
				throw GrpcUtils.TranslateFault(Context, e, false);
			}
		}

		public override void Dispose()
		{
			// Null-conditional because the writer may never have created a call.
			_request.Call?.Dispose();
			base.Dispose();
		}
	}

	/// <summary>
	/// Creates its server-streaming call lazily: the first move opens the client channel and then
	/// invokes the factory, and later moves reuse the stored Call.
	/// </summary>
	public sealed class GrpcServerStreamingResponseWrapperReader<TResponse> : ResponseReader<TResponse>
	{
		private readonly Func<AsyncServerStreamingCall<ParametersWrapper<TResponse>>> _createCall;
		private readonly GrpcClientEnvelope _envelope;

		public GrpcServerStreamingResponseWrapperReader
		(
			ClientCallContext context,
			GrpcClientEnvelope envelope,
			Func<AsyncServerStreamingCall<ParametersWrapper<TResponse>>> createCall
		)
			: base(context)
		{
			_envelope = envelope;
			_createCall = createCall;
		}

		/// <summary>
		/// Null until the first MoveNextCoreAsync, and it stays null if opening the channel or the
		/// factory throws.
		/// </summary>
		public AsyncServerStreamingCall<ParametersWrapper<TResponse>> Call { get; private set; }

		protected override async ValueTask<bool> MoveNextCoreAsync()
		{
			try
			{
				if (Call is null)
				{
					// The ValueTask is awaited only when it has not already completed
					// successfully; a faulted or pending task is awaited so its exception surfaces
					// here.
					ValueTask task = Context.Client.Channel.OpenAsync();

					if (!task.IsCompletedSuccessfully)
						await task.ConfigureAwait(false);

					// The call is built only after the channel is open, so it starts on a ready
					// channel.
					Call = _createCall();
				}

				var stream = Call.ResponseStream;
				bool result = await stream.MoveNext(Context.CancellationToken).ConfigureAwait(false);
				Context.CancellationToken.ThrowIfCancellationRequested();

				if (result)
				{
					Current = stream.Current.Item1;
				}
				else
				{
					Current = default(TResponse);
					_envelope.Complete(Call);
				}

				return result;
			}
			catch (RpcException e)
			{
				throw GrpcUtils.TranslateFault(Context, e, false);
			}
		}

		public override void Dispose()
		{
			Call?.Dispose();
			base.Dispose();
		}
	}

	/// <summary>
	/// Client-streaming call with an unwrapped response; the base receives a request writer built
	/// from the factory, and the response can be read only after that writer has produced its call.
	/// </summary>
	public sealed class GrpcStreamingCall<TRequest, TResponse> : StreamingCall<TRequest, TResponse>
	{
		private readonly GrpcClientEnvelope _envelope;

		internal GrpcStreamingCall
		(
			ClientCallContext context,
			GrpcClientEnvelope envelope,
			Func<AsyncClientStreamingCall<ParametersWrapper<TRequest>, TResponse>> createCall
		)
			: base(new GrpcClientStreamingRequestWriter<TRequest, TResponse>(context, envelope, createCall))
		{
			_envelope = envelope;
		}

		/// <summary>
		/// The cast holds because the constructor always passes this writer type to the base.
		/// </summary>
		public new GrpcClientStreamingRequestWriter<TRequest, TResponse> Request => (GrpcClientStreamingRequestWriter<TRequest, TResponse>)base.Request;

		public override async ValueTask<TResponse> GetResponseAsync()
		{
			var call = Request.Call ?? throw new InvalidOperationException("Writer.CompleteAsync not called");
			try
			{
				// The single response arrives after the request stream is finished; gRPC errors
				// are translated like the readers' errors.
				return await call.ResponseAsync.ConfigureAwait(false);
			}
			catch (RpcException e)
			{
				throw GrpcUtils.TranslateFault(Context, e, false);
			}
		}

		public override void Dispose()
		{
			// The type pattern also rejects null, so the envelope is told only about a call that
			// was actually created.
			if (Request.Call is AsyncClientStreamingCall<ParametersWrapper<TRequest>, TResponse> call)
			{
				_envelope.Complete(call, true);
			}

			base.Dispose();
		}
	}

	/// <summary>
	/// Same flow as GrpcStreamingCall, but the response is ParametersWrapper-wrapped and the
	/// payload is unwrapped from Item1.
	/// </summary>
	public sealed class GrpcStreamingWrapperCall<TRequest, TResponse> : StreamingCall<TRequest, TResponse>
	{
		private readonly GrpcClientEnvelope _envelope;

		internal GrpcStreamingWrapperCall
		(
			ClientCallContext context,
			GrpcClientEnvelope envelope,
			Func<AsyncClientStreamingCall<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>>> createCall
		)
			: base(new GrpcClientStreamingRequestWriter<TRequest, ParametersWrapper<TResponse>>(context, envelope, createCall))
		{
			_envelope = envelope;
		}

		public new GrpcClientStreamingRequestWriter<TRequest, ParametersWrapper<TResponse>> Request => (GrpcClientStreamingRequestWriter<TRequest, ParametersWrapper<TResponse>>)base.Request;

		public override async ValueTask<TResponse> GetResponseAsync()
		{
			var call = Request.Call ?? throw new InvalidOperationException("Writer.CompleteAsync not called");
			try
			{
				return (await call.ResponseAsync.ConfigureAwait(false)).Item1;
			}
			catch (RpcException e)
			{
				throw GrpcUtils.TranslateFault(Context, e, false);
			}
		}

		public override void Dispose()
		{
			if (Request.Call is AsyncClientStreamingCall<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>> call)
			{
				_envelope.Complete(call, true);
			}

			base.Dispose();
		}
	}

	/// <summary>
	/// Subscription whose messages carry nothing for the callback: each received message only
	/// triggers the parameterless action.
	/// </summary>
	internal sealed class NotifyArgs : NotifyBaseArgs<AsyncServerStreamingCall<ParametersWrapper>>
	{
		private readonly Action _raiseAction;

		public NotifyArgs(string name, ServiceClient client, GrpcClientEnvelope envelope, Action raiseAction, Func<(AsyncServerStreamingCall<ParametersWrapper> call, System.Threading.CancellationToken cancellationToken)> createCall)
			: base(name, client, envelope, createCall)
		{
			_raiseAction = raiseAction;
		}

		protected override Task<bool> MoveNext(AsyncServerStreamingCall<ParametersWrapper> call, System.Threading.CancellationToken cancellationToken)
		{
			return call.ResponseStream.MoveNext(cancellationToken);
		}

		protected override ValueTask RaiseAction(AsyncServerStreamingCall<ParametersWrapper> call)
		{
			_ = call.ResponseStream.Current;
			_raiseAction();

			return default;
		}

		protected override Task<Metadata> ReadResponseHeaders(AsyncServerStreamingCall<ParametersWrapper> call)
		{
			return call.ResponseHeadersAsync;
		}

		protected override async Task<Metadata> ReadMetadata(AsyncServerStreamingCall<ParametersWrapper> call)
		{
			// Trailers are read after the headers task settles; ReceiveNotify calls this only once
			// MoveNext has returned false, when the stream has ended.
			await call.ResponseHeadersAsync.ConfigureAwait(false);
			return call.GetTrailers();
		}
	}

	/// <summary>
	/// Runs one long-lived notification subscription: ReceiveNotify loops over the call from the
	/// factory, and subclasses supply reading, dispatch and metadata access for the concrete call
	/// type.
	/// </summary>
	internal abstract class NotifyBaseArgs<TCall> : INotifyArgs
		where TCall : class, IDisposable
	{
		private readonly string _name;
		private readonly ServiceClient _client;
		private readonly GrpcClientEnvelope _envelope;
		private readonly Func<(TCall call, System.Threading.CancellationToken cancellationToken)> _createCall;

		/// <summary>
		/// Starts true and becomes false once CreateCall succeeds, and again when ReceiveNotify
		/// exits.
		/// </summary>
		public bool Running { get; private set; } = true;

		protected NotifyBaseArgs(string name, ServiceClient client, GrpcClientEnvelope envelope, Func<(TCall call, System.Threading.CancellationToken cancellationToken)> createCall)
		{
			_name = name;
			_client = client;
			_envelope = envelope;
			_createCall = createCall;
		}

		public async Task ReceiveNotify()
		{
			TCall call = null;
			System.Threading.CancellationToken cancellationToken = default;

			try
			{
				try
				{
					// If the first call cannot be created, the loop never starts and the finally
					// block sees no call.
					if (!CreateCall(ref call, ref cancellationToken))
						return;

					while (true)
					{
						// Every read waits the throttling delay first; cancellation during the
						// delay throws, the outer catch swallows it and the loop ends.
						await Task.Delay(_client.Settings.ThrottlingDelay, cancellationToken).ConfigureAwait(false);

						if (_client.Channel.IsNotAvailable() || cancellationToken.IsCancellationRequested)
							return;

						bool restart = false;

						try
						{
							if (await MoveNext(call, cancellationToken).ConfigureAwait(false))
							{
								ValueTask task = RaiseAction(call);
								if (!task.IsCompletedSuccessfully)
									await task.ConfigureAwait(false);
							}
							else
							{
								try
								{
									// The stream ended, so the trailers decide: a complete-notify
									// status stops the subscription, while any other status or an
									// error reading trailers leads to a restart.
									var trailers = await ReadMetadata(call).ConfigureAwait(false);

									// http://www.grpc.io/docs/guides/wire.html
									// http://www.grpc.io/docs/guides/error.html

									if (GrpcUtils.IsCompleteNotifyStatus(trailers))
									{
										return;
									}
								}
								catch
								{ }

								restart = true;
							}
						}
						catch (RpcException e)
						{
							if (_client.Channel.IsNotAvailable() || cancellationToken.IsCancellationRequested)
								return;

							// The fault is translated only to classify it; a lost connection
							// restores the envelope under its ConnectSync lock before the call is
							// rebuilt.
							var fault = GrpcUtils.TranslateFault(ClientCallBuilder.Prepare(null, _client, _name), e);
							if (fault is ServiceConnectionLostException)
							{
								lock (_envelope.ConnectSync)
								{
									_envelope.Restore();
								}
							}

							restart = true;
						}

						// A successful read needs no restart, so the loop goes back to the delay
						// and the next message.
						if (!restart)
							continue;

						if (_client.Channel.IsNotAvailable() || cancellationToken.IsCancellationRequested)
							return;

						// The channel is reopened before the call is rebuilt, so the new call runs
						// on an open channel.
						await _client.Channel.OpenAsync().ConfigureAwait(false);

						if (!CreateCall(ref call, ref cancellationToken))
							return;
					}
				}
				catch
				{ }
			}
			finally
			{
				// Whatever ended the loop, the subscription is marked stopped; awaiting the
				// headers lets the call settle, any error is ignored, and then the call is
				// disposed.
				Running = false;

				if (call is not null)
				{
					try
					{
						await ReadResponseHeaders(call).ConfigureAwait(false);
					}
					catch
					{ }
					call.Dispose();
				}
			}
		}

		protected abstract Task<bool> MoveNext(TCall call, System.Threading.CancellationToken cancellationToken);

		protected abstract ValueTask RaiseAction(TCall call);

		protected abstract Task<Metadata> ReadResponseHeaders(TCall call);
		protected abstract Task<Metadata> ReadMetadata(TCall call);

		/// <summary>
		/// Replaces the call and token from the factory; on failure it logs, faults the client's
		/// envelope when the client is an IGrpcClient and returns false so the loop stops.
		/// </summary>
		private bool CreateCall(ref TCall call, ref System.Threading.CancellationToken cancellationToken)
		{
			try
			{
				(call, cancellationToken) = _createCall();
				// Running turns false once a subscription call exists, which the channel opening
				// waits for. The finally block in ReceiveNotify keeps it false when the loop ends.
				Running = false;
				return true;
			}
			catch (Exception e)
			{
				// The tuple assignment never ran, so call still holds the previous call on a
				// restart, or null on the first attempt.
				call?.Dispose();

				GrpcEnvironment.Logger.Error(e, "Notify create call " + _name);

				(_client as IGrpcClient)?.S_GetEnvelope().Fault();
				return false;
			}
		}
	}

	/// <summary>
	/// Subscription whose messages carry a TResponse; each message's unwrapped Item1 is passed to
	/// the callback.
	/// </summary>
	internal sealed class NotifyArgs<TResponse> : NotifyBaseArgs<AsyncServerStreamingCall<ParametersWrapper<TResponse>>>
	{
		private readonly Action<TResponse> _raiseAction;

		public NotifyArgs(string name, ServiceClient client, GrpcClientEnvelope envelope, Action<TResponse> raiseAction, Func<(AsyncServerStreamingCall<ParametersWrapper<TResponse>> call, System.Threading.CancellationToken cancellationToken)> createCall)
			: base(name, client, envelope, createCall)
		{
			_raiseAction = raiseAction;
		}

		protected override Task<bool> MoveNext(AsyncServerStreamingCall<ParametersWrapper<TResponse>> call, System.Threading.CancellationToken cancellationToken)
		{
			return call.ResponseStream.MoveNext(cancellationToken);
		}

		protected override ValueTask RaiseAction(AsyncServerStreamingCall<ParametersWrapper<TResponse>> call)
		{
			// The callback runs on the receive loop, and any exception it throws ends the
			// subscription through the outer catch.
			_raiseAction(call.ResponseStream.Current.Item1);
			return default;
		}

		protected override Task<Metadata> ReadResponseHeaders(AsyncServerStreamingCall<ParametersWrapper<TResponse>> call)
		{
			return call.ResponseHeadersAsync;
		}

		protected override async Task<Metadata> ReadMetadata(AsyncServerStreamingCall<ParametersWrapper<TResponse>> call)
		{
			await call.ResponseHeadersAsync.ConfigureAwait(false);
			return call.GetTrailers();
		}
	}
}
