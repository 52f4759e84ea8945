/*
 * Base class for generated gRPC clients. It adds a session and connection lifecycle on top of a
 * CallInvoker. Opening a channel runs either a plain S_Open call or a token exchange, then starts
 * the subclass's notify streams and waits until none of them is still Running. Unary calls open
 * the channel lazily and reopen it after a keep-alive fault; one-way calls run on a dedicated
 * thread. Streaming, notify and message calls pass a local factory to helper types that create the
 * call themselves. All connection state, the session and the ConnectSync lock live in the shared
 * GrpcClientEnvelope.
 */
using Grpc.Core;
using Grpc.Core.Internal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.GRPC.Communication.DomainAuthentication;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Communication
{
	/// <summary>
	/// T lets ClientBase&lt;T&gt; build derived client instances. The constructor taking an object
	/// copies the envelope, storage, settings, notify callback and authentication context from the
	/// source client. Both instances then see the same state and session, but each keeps its own
	/// notify task list and its own thread executor.
	/// </summary>
	public abstract class GrpcClient<T> : ClientBase<T>, IDisposable where T : ClientBase<T>
	{
		/// <summary>
		/// Holds the state, session id and key, the ConnectSync lock and the notify cancellation
		/// token. The copying constructor replaces this fresh instance with the source client's
		/// envelope.
		/// </summary>
		private readonly GrpcClientEnvelope _envelope = new GrpcClientEnvelope();
		/// <summary>
		/// Resolves Method descriptors by name and MethodType for every call in this class, and
		/// supplies EndpointAddress.
		/// </summary>
		private readonly GrpcMarshallerStorage _storage;
		private readonly ClientSettings _settings;
		/// <summary>
		/// Subclass callback that fills a list with notify subscriptions. S_OpenCore calls it on
		/// every open, after the session exists.
		/// </summary>
		private readonly Action<List<INotifyArgs>> _readNotifyAction;
		/// <summary>
		/// Tasks of the notify receive loops started by StartNotify. Access is guarded by locking
		/// on the list itself. The list is cleared at each open and at each close.
		/// </summary>
		private readonly List<Task> _notifyTasks = new List<Task>();
		/// <summary>
		/// Set only when a Windows authentication exchange completes, and disposed and cleared by
		/// S_Close.
		/// </summary>
		private IAuthClientContext _authenticationClient;
		/// <summary>
		/// Created lazily through ThreadExecutor. The close methods dispose it and set it back to
		/// null, so a later one-way call builds a new one.
		/// </summary>
		private DedicatedThreadExecutor _threadExecutor;

		/// <summary>
		/// Адрес
		/// </summary>
		public string EndpointAddress
		{
			// Null when the client was built from a bare CallInvoker, because that constructor
			// passes no target to the storage.
			get { return _storage.EndpointAddress; }
		}

		/// <summary>
		/// Состояние
		/// </summary>
		public ServiceState State
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _envelope.State; }
		}

		/// <summary>
		/// Действие, происходящее при изменении состояния
		/// </summary>
		public Action<ServiceState> OnStateChanging
		{
			get { return _envelope.OnStateChanging; }
			set { _envelope.OnStateChanging = value; }
		}

		/// <summary>
		/// Действие, происходящее при переподключении
		/// </summary>
		public Action OnRestore
		{
			get { return _envelope.OnRestore; }
			set { _envelope.OnRestore = value; }
		}

		/// <summary>
		/// Подключен: the channel is open (the envelope marks it Opened once the session is set and
		/// the notify streams run) and carries a session.
		/// </summary>
		public bool IsConnected
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return (_envelope.State == ServiceState.Run || _envelope.State == ServiceState.Opened) && _envelope.SessionId != null; }
		}

		/// <summary>
		/// Created on first use by AsyncExecute, so a client that never makes one-way calls never
		/// starts the thread.
		/// </summary>
		private DedicatedThreadExecutor ThreadExecutor => _threadExecutor ?? (_threadExecutor = new DedicatedThreadExecutor("GRPC client", -1));

		// <inheritdoc />
		protected GrpcClient(string serviceName, ClientSettings settings, Action<List<INotifyArgs>> readNotifyAction, Channel channel) : base(channel)
		{
			// The channel target becomes the endpoint address reported by EndpointAddress.
			this._storage = new GrpcMarshallerStorage(channel.Target, serviceName, settings);
			this._settings = settings;
			this._readNotifyAction = readNotifyAction;
		}
		// <inheritdoc />
		protected GrpcClient(string serviceName, ClientSettings settings, Action<List<INotifyArgs>> readNotifyAction, CallInvoker callInvoker) : base(callInvoker)
		{
			// A CallInvoker exposes no target, so the storage is created without an address.
			this._storage = new GrpcMarshallerStorage(null, serviceName, settings);
			this._settings = settings;
			this._readNotifyAction = readNotifyAction;
		}
		// <inheritdoc />
		protected GrpcClient(object client, ClientBaseConfiguration configuration) : base(configuration)
		{
			// Throws InvalidCastException if client is not a GrpcClient<T>. Sharing the envelope
			// means a state change made through either instance is seen by both.
			var grpcClient = (GrpcClient<T>)client;
			this._envelope = grpcClient._envelope;
			this._storage = grpcClient._storage;
			this._settings = grpcClient._settings;
			this._readNotifyAction = grpcClient._readNotifyAction;
			this._authenticationClient = grpcClient._authenticationClient;
		}

		#region Auxiliary service methods

		/// <summary>
		/// Проверка состояния сессии
		/// </summary>
		public async ValueTask<bool> S_IsAlive(ServiceClient client) 
		{
			// Checks the session with a unary call. It returns true on success and false when the
			// translated fault is a ServiceConnectionLostException; in that case the envelope is
			// restored first. Any other fault is thrown.
			const string methodName = "S_IsAlive";
			Method<ParametersWrapper, ParametersWrapper> method = _storage.GetMethod<ParametersWrapper, ParametersWrapper>(methodName, MethodType.Unary);

			AsyncUnaryCall<ParametersWrapper> call = null;

			try
			{
				// Uses the envelope's system call options, not a per-call context, because this is
				// a service call and not a user call.
				call = CallInvoker.AsyncUnaryCall(method, null, _envelope.GetSystemContext(), ParametersWrapper.Instance);
				await call.ResponseAsync.ConfigureAwait(false);
				// On success the call is handed to the envelope with true, while S_Open passes
				// false at the same point.
				_envelope.Complete(call, true);
				return true;
			}
			catch (RpcException ex)
			{
				// call is still null if AsyncUnaryCall itself threw, hence the null-conditional
				// dispose.
				call?.Dispose();
				_envelope.Fault();

				ClientCallContext context = ClientCallBuilder.Prepare(null, client, methodName);
				Exception errorException = GrpcUtils.TranslateFault(context, ex, true);
				if (errorException is ServiceConnectionLostException)
				{
					// Restores under ConnectSync, the lock S_ReOpen holds while reopening, so a
					// restore cannot interleave with a reopen in progress.
					lock (_envelope.ConnectSync)
						_envelope.Restore();

					return false;
				}
					
				throw errorException;
			}
		}

		/// <summary>
		/// Blocks on S_OpenCore. A null list means the state was already Run, so the method neither
		/// waits nor marks the envelope Opened. Otherwise it polls every 10 ms until no
		/// subscription is Running or the service is gone. For example, with three subscriptions it
		/// keeps waiting while any one of them reports Running.
		/// </summary>
		internal void S_OpenChannel(ServiceClient client)
		{
			List<INotifyArgs> notifyList = S_OpenCore(client).Execute();
			if (notifyList == null)
				return;

			while (client.IsServiceExists() && notifyList.Any(a => a.Running))
				Thread.Sleep(10);

			_envelope.Opened();
		}

		/// <summary>
		/// Async twin of S_OpenChannel that waits with Task.Delay instead of blocking a thread with
		/// Thread.Sleep.
		/// </summary>
		internal async ValueTask S_OpenChannelAsync(ServiceClient client)
		{
			List<INotifyArgs> notifyList = await S_OpenCore(client).ConfigureAwait(false);
			if (notifyList == null)
				return;

			while (client.IsServiceExists() && notifyList.Any(a => a.Running))
				await Task.Delay(10).ConfigureAwait(false);

			_envelope.Opened();
		}

		/// <summary>
		/// Открытие канала
		/// </summary>
		public async ValueTask<List<INotifyArgs>> S_OpenCore(ServiceClient client)
		{
			// Waits in 10 ms steps while the state is WaitRun. If the state is then Run, it
			// returns null so callers skip the notify wait and the Opened step.
			while (_envelope.State == ServiceState.WaitRun)
				await Task.Delay(10).ConfigureAwait(false);

			if (_envelope.State == ServiceState.Run)
				return null;

			// Marks the envelope as opening and drops tasks from any earlier session before
			// authentication starts.
			_envelope.Opening();
			ClearNotifyTasks();

			// The setting chooses between the token exchange and the plain S_Open call. Either one
			// must leave a session in the envelope before the notify streams start.
			if (_settings.WindowsAuthentication)
				await S_WindowsAuthentication(client).ConfigureAwait(false);
			else
				await S_Open(client).ConfigureAwait(false);

			List<INotifyArgs> notifyList = new List<INotifyArgs>();
			// Each notify Execute method the callback invokes starts its receive loop at once and
			// records its task. An empty list makes the callers' wait loops end immediately.
			_readNotifyAction(notifyList);
			return notifyList;
		}

		private async ValueTask S_Open(ServiceClient client)
		{
			// Plain open. A fault sets the envelope to faulted and throws the translated
			// exception; unlike S_IsAlive, it never restores the envelope or returns quietly.
			const string methodName = "S_Open";
			Method<ParametersWrapper, ParametersWrapper> method = _storage.GetMethod<ParametersWrapper, ParametersWrapper>(methodName, MethodType.Unary);

			AsyncUnaryCall<ParametersWrapper> call = null;

			try
			{
				call = CallInvoker.AsyncUnaryCall(method, null, _envelope.GetSystemContext(), ParametersWrapper.Instance);
				await call.ResponseAsync.ConfigureAwait(false);
				_envelope.Complete(call, false);
			}
			catch (RpcException ex)
			{
				call?.Dispose();
				_envelope.Fault();

				ClientCallContext context = ClientCallBuilder.Prepare(null, client, methodName);
				throw GrpcUtils.TranslateFault(context, ex, true);
			}
		}

		private async ValueTask S_WindowsAuthentication(ServiceClient client)
		{
			// Gets the target name, then exchanges tokens with the server until the auth context
			// is complete. The first reply must carry a session key in its trailers. Every later
			// reply must carry the same key byte for byte. The key and its derived session id are
			// stored in the envelope at the end.
			const string methodName = "S_WindowsAuthentication";
			Method<ParametersWrapper<byte[]>, ParametersWrapper<byte[]>> method = _storage.GetWrapperMethod<byte[], byte[]>(methodName, MethodType.Unary);

			AsyncUnaryCall<ParametersWrapper<byte[]>> call = null;
			
			string targetName = await S_GetSpn(client).ConfigureAwait(false);
			// AuthContexelreRio creates the context that produces the outgoing tokens from the
			// server's replies.
			IAuthClientContext authenticationClient = AuthContexelreRio.CreateAuthClientContext(targetName);
			byte[] sessionKey = null;
			byte[] messageBytes = null;

			while (true)
			{
				try
				{
					// The first round passes null because no server reply exists yet. Each later
					// round passes the previous reply token.
					byte[] data = authenticationClient.Initiate(messageBytes);
					// A context that is complete and has nothing left to send ends the exchange
					// without another call.
					if (authenticationClient.Completed && data.Length == 0) 
						break;

					// The first round sends a null session key; later rounds send the key the
					// server returned.
					call = CallInvoker.AsyncUnaryCall(method, null, GrpcClientEnvelope.GetSystemContext(sessionKey), ParametersWrapper.Create(data));
					messageBytes = (await call.ResponseAsync.ConfigureAwait(false)).Item1;
					// Trailers are read only after the response has been awaited, when they are
					// available.
					byte[] transferSessionKey = SessionManager.GetSession(call.GetTrailers());
					if (sessionKey == null)
					{
						if (transferSessionKey == null)
							throw new InvalidOperationException("Session not transferred");

						sessionKey = transferSessionKey;
					}
					else
					{
						// A key that differs from the first round's key aborts the exchange. This
						// InvalidOperationException is not caught by the RpcException handler, but
						// the finally block still disposes the call.
						if (!Common.Helpers.StreamHelper.EqualBytesLongUnrolled(transferSessionKey, sessionKey))
							throw new InvalidOperationException("Session corrupted");
					}

					// The final token of a completed context has been sent; the exchange ends here.
					if (authenticationClient.Completed)
						break;
				}
				catch (RpcException ex)
				{
					// Only transport faults set the envelope to faulted. The session check
					// failures above propagate without changing the state.
					_envelope.Fault();
					ClientCallContext context = ClientCallBuilder.Prepare(null, client, methodName);
					throw GrpcUtils.TranslateFault(context, ex, true);
				}
				finally
				{
					// Disposes each round's call and resets the variable, so every iteration
					// starts without a call to dispose.
					if (call != null)
					{
						call.Dispose();
						call = null;
					}
				}
			}

			// _authenticationClient is replaced only after a completed exchange, so a failed
			// exchange leaves the previous value in place.
			string sessionId = SessionManager.GetSessionId(sessionKey);
			_authenticationClient = authenticationClient;
			_envelope.SetSession(sessionId, sessionKey);
		}

		private async Task<string> S_GetSpn(ServiceClient client)
		{
			// Returns the server's target name for the auth context. An Unimplemented status
			// yields an empty string instead of a fault; any other fault sets the envelope to
			// faulted and throws.
			const string methodName = "S_GetSpn";
			Method<ParametersWrapper, string> method = _storage.GetMethod<ParametersWrapper, string>(methodName, MethodType.Unary);

			try
			{
				// Sent with a null session key because no session exists yet at this stage.
				return await CallInvoker.AsyncUnaryCall(method, null, GrpcClientEnvelope.GetSystemContext(null), ParametersWrapper.Instance).ResponseAsync.ConfigureAwait(false);
			}
			catch (RpcException ex)
			{
				if (ex.Status.StatusCode == StatusCode.Unimplemented)
					return string.Empty;

				_envelope.Fault();

				ClientCallContext context = ClientCallBuilder.Prepare(null, client, methodName);
				throw GrpcUtils.TranslateFault(context, ex, true);
			}
		}

		/// <summary>
		/// Concurrent callers that hit keep-alive faults are serialized by ConnectSync. Each one
		/// re-checks NeedOpen after the previous holder has finished, and reopens synchronously on
		/// the caller's thread.
		/// </summary>
		public void S_ReOpen(ClientCallContext context)
		{
			lock (_envelope.ConnectSync)
			{
				_envelope.Restore();
				if (_envelope.NeedOpen)
					S_OpenChannel(context.Client);
			}
		}

		/// <summary>
		/// Закрытие канала
		/// </summary>
		public void S_CloseChannel()
		{
			// Skips the close call when the state is already unavailable, but still disposes the
			// executor.
			if (!_envelope.State.IsNotAvailable())
				S_Close().Execute();

			// The field is cleared before disposal, so the next ThreadExecutor access creates a
			// new executor instead of reusing the disposed one.
			DedicatedThreadExecutor tmpThreadExecutor = _threadExecutor;
			if (tmpThreadExecutor is null)
				return;

			_threadExecutor = null;
			tmpThreadExecutor.Dispose();
		}

		/// <summary>
		/// Закрытие канала
		/// </summary>
		public async ValueTask S_CloseChannelAsync()
		{
			// Async twin of S_CloseChannel with the same order of steps.
			if (!_envelope.State.IsNotAvailable())
				await S_Close().ConfigureAwait(false);

			DedicatedThreadExecutor tmpThreadExecutor = _threadExecutor;
			if (tmpThreadExecutor is null)
				return;

			_threadExecutor = null;
			tmpThreadExecutor.Dispose();
		}

		/// <summary>
		/// Закрытие канала
		/// </summary>
		private async ValueTask S_Close()
		{
			// The call options are built before the auth context is disposed and the envelope is
			// switched to closing. Any failure of the close call is only logged, so the notify
			// tasks are always cleared and the envelope always reaches Close().
			const string methodName = "S_Close";
			Method<ParametersWrapper, ParametersWrapper> method = _storage.GetMethod<ParametersWrapper, ParametersWrapper>(methodName, MethodType.Unary);

			AsyncUnaryCall<ParametersWrapper> call = null;

			CallOptions callOptions = _envelope.GetSystemContext();

			_authenticationClient?.Dispose();
			_authenticationClient = null;

			_envelope.Closing();

			try
			{
				call = CallInvoker.AsyncUnaryCall(method, null, callOptions, ParametersWrapper.Instance);
				await call.ResponseAsync.ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				// Every exception is caught here, not only RpcException, so closing never throws
				// from the server call.
				GrpcEnvironment.Logger.Warning(ex, methodName);
			}
			finally
			{
				call?.Dispose();
			}

			ClearNotifyTasks();
			_envelope.Close();
		}

		/// <summary>
		/// Получить контекст сессии
		/// </summary>
		public GrpcClientEnvelope S_GetEnvelope()
		{
			// Returns the shared instance itself, so callers change the same state this client
			// uses.
			return _envelope;
		}

		/// <summary>
		/// Получить хранилище
		/// </summary>
		public GrpcMarshallerStorage S_GetStorage()
		{
			return _storage;
		}

		#endregion

		#region Auxiliary methods

		/// <summary>
		/// Silently drops the work when the envelope is unavailable. Otherwise it queues the work
		/// on the dedicated executor and returns at once.
		/// </summary>
		private void AsyncExecute(Action action)
		{
			if (_envelope.State.IsNotAvailable())
				return;

			ThreadExecutor.Add(action);
		}

		private void StartNotify(Task task)
		{
			lock (_notifyTasks)
				_notifyTasks.Add(task);
		}

		private void ClearNotifyTasks()
		{
			lock (_notifyTasks)
				_notifyTasks.Clear();
		}

		#endregion

		#region Base call methods

		/// <inheritdoc />
		public void Dispose()
		{
			// Closes first, because S_Close still uses the envelope, and disposes the envelope
			// afterwards. The close is synchronous and may block on the close call.
			S_CloseChannel();
			_envelope.Dispose();
			GC.SuppressFinalize(this);
		}

		protected async ValueTask<TResponse> ExecuteUnary<TRequest, TResponse>(string name, TRequest request, ClientCallContext context) where TRequest : class where TResponse : class
		{
			// Opens the channel lazily, resolves the method and calls it with the per-call context
			// from the envelope. On a keep-alive fault it reopens and, if the context allows,
			// calls itself again. Example: a SessionExpiredException with KeepAlive set leads to
			// S_ReOpen. If CanRecall is true, a second attempt follows; if it is false, the
			// expired-session fault is thrown even though the channel was reopened.
			AsyncUnaryCall<TResponse> call = null;

			try
			{
				// NeedOpen is checked on every attempt, including the recursive ones after
				// S_ReOpen.
				if (_envelope.NeedOpen)
					await S_OpenChannelAsync(context.Client).ConfigureAwait(false);

				Method<TRequest, TResponse> method = _storage.GetMethod<TRequest, TResponse>(name, MethodType.Unary);
				call = CallInvoker.AsyncUnaryCall(method, null, _envelope.GetContext(context), request);
				TResponse response = await call.ResponseAsync.ConfigureAwait(false);
				_envelope.Complete(call, true);
				return response;
			}
			catch (RpcException ex)
			{
				call?.Dispose();

				// Translated with false, unlike the service calls above, which pass true.
				Exception fault = GrpcUtils.TranslateFault(context, ex, false);
				if (SessionKeepAlive(fault))
				{
					S_ReOpen(context);

					if (context.CanRecall())
						return await ExecuteUnary<TRequest, TResponse>(name, request, context).ConfigureAwait(false);
				}

				throw fault;
			}
		}

		protected async ValueTask<TResponse> ExecuteUnaryRequest<TRequest, TResponse>(string name, ParametersWrapper<TRequest> request, ClientCallContext context) where TResponse : class
		{
			// Same flow as ExecuteUnary, but the request arrives already wrapped and the method
			// comes from GetRequestWrapperMethod.
			AsyncUnaryCall<TResponse> call = null;

			try
			{
				if (_envelope.NeedOpen)
					await S_OpenChannelAsync(context.Client).ConfigureAwait(false);

				Method<ParametersWrapper<TRequest>, TResponse> method = _storage.GetRequestWrapperMethod<TRequest, TResponse>(name, MethodType.Unary);
				call = CallInvoker.AsyncUnaryCall(method, null, _envelope.GetContext(context), request);
				TResponse response = await call.ResponseAsync.ConfigureAwait(false);
				_envelope.Complete(call, true);
				return response;
			}
			catch (RpcException ex)
			{
				call?.Dispose();

				Exception fault = GrpcUtils.TranslateFault(context, ex, false);
				if (SessionKeepAlive(fault))
				{
					S_ReOpen(context);

					if (context.CanRecall())
						return await ExecuteUnaryRequest<TRequest, TResponse>(name, request, context).ConfigureAwait(false);
				}

				throw fault;
			}
		}

		protected async ValueTask<TResponse> ExecuteUnaryResponse<TRequest, TResponse>(string name, TRequest request, ClientCallContext context) where TRequest : class
		{
			// Same flow as ExecuteUnary; the server reply is a wrapper whose Item1 is returned.
			AsyncUnaryCall<ParametersWrapper<TResponse>> call = null;

			try
			{
				if (_envelope.NeedOpen)
					await S_OpenChannelAsync(context.Client).ConfigureAwait(false);

				Method<TRequest, ParametersWrapper<TResponse>> method = _storage.GetResponseWrapperMethod<TRequest, TResponse>(name, MethodType.Unary);
				call = CallInvoker.AsyncUnaryCall(method, null, _envelope.GetContext(context), request);
				ParametersWrapper<TResponse> response = await call.ResponseAsync.ConfigureAwait(false);
				_envelope.Complete(call, true);
				return response.Item1;
			}
			catch (RpcException ex)
			{
				call?.Dispose();

				Exception fault = GrpcUtils.TranslateFault(context, ex, false);
				if (SessionKeepAlive(fault))
				{
					S_ReOpen(context);

					if (context.CanRecall())
						return await ExecuteUnaryResponse<TRequest, TResponse>(name, request, context).ConfigureAwait(false);
				}

				throw fault;
			}
		}

		protected async ValueTask<TResponse> ExecuteUnaryWrapper<TRequest, TResponse>(string name, ParametersWrapper<TRequest> request, ClientCallContext context)
		{
			// Both request and reply are wrappers; only Item1 of the reply reaches the caller.
			AsyncUnaryCall<ParametersWrapper<TResponse>> call = null;

			try
			{
				if (_envelope.NeedOpen)
					await S_OpenChannelAsync(context.Client).ConfigureAwait(false);

				Method<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>> method = _storage.GetWrapperMethod<TRequest, TResponse>(name, MethodType.Unary);
				call = CallInvoker.AsyncUnaryCall(method, null, _envelope.GetContext(context), request);
				ParametersWrapper<TResponse> response = await call.ResponseAsync.ConfigureAwait(false);
				_envelope.Complete(call, true);
				return response.Item1;
			}
			catch (RpcException ex)
			{
				call?.Dispose();

				Exception fault = GrpcUtils.TranslateFault(context, ex, false);
				if (SessionKeepAlive(fault))
				{
					S_ReOpen(context);

					if (context.CanRecall())
						return await ExecuteUnaryWrapper<TRequest, TResponse>(name, request, context).ConfigureAwait(false);
				}

				throw fault;
			}
		}

		protected async ValueTask ExecuteUnaryAction<TRequest>(string name, TRequest request, ClientCallContext context) where TRequest : class
		{
			// Same flow as ExecuteUnary for calls with no result; the empty reply is awaited only
			// to surface faults.
			AsyncUnaryCall<ParametersWrapper> call = null;

			try
			{
				if (_envelope.NeedOpen)
					await S_OpenChannelAsync(context.Client).ConfigureAwait(false);

				Method<TRequest, ParametersWrapper> method = _storage.GetMethod<TRequest, ParametersWrapper>(name, MethodType.Unary);
				call = CallInvoker.AsyncUnaryCall(method, null, _envelope.GetContext(context), request);
				await call.ResponseAsync.ConfigureAwait(false);
				_envelope.Complete(call, true);
			}
			catch (RpcException ex)
			{
				call?.Dispose();

				Exception fault = GrpcUtils.TranslateFault(context, ex, false);
				if (SessionKeepAlive(fault))
				{
					S_ReOpen(context);

					if (context.CanRecall())
					{
						await ExecuteUnaryAction(name, request, context).ConfigureAwait(false);
						return;
					}
				}

				throw fault;
			}
		}

		protected async ValueTask ExecuteUnaryActionRequest<TRequest>(string name, ParametersWrapper<TRequest> request, ClientCallContext context)
		{
			// Wrapped request with no result; a retry re-enters this same method with the same
			// wrapper.
			AsyncUnaryCall<ParametersWrapper> call = null;

			try
			{
				if (_envelope.NeedOpen)
					await S_OpenChannelAsync(context.Client).ConfigureAwait(false);

				Method<ParametersWrapper<TRequest>, ParametersWrapper> method = _storage.GetRequestWrapperMethod<TRequest, ParametersWrapper>(name, MethodType.Unary);
				call = CallInvoker.AsyncUnaryCall(method, null, _envelope.GetContext(context), request);
				await call.ResponseAsync.ConfigureAwait(false);
				_envelope.Complete(call, true);
			}
			catch (RpcException ex)
			{
				call?.Dispose();

				Exception fault = GrpcUtils.TranslateFault(context, ex, false);
				if (SessionKeepAlive(fault))
				{
					S_ReOpen(context);

					if (context.CanRecall())
					{
						await ExecuteUnaryActionRequest(name, request, context).ConfigureAwait(false);
						return;
					}
				}

				throw fault;
			}
		}

		protected void ExecuteUnaryOneWay<TRequest>(string name, TRequest request, ClientCallContext context) where TRequest : class
		{
			// Fire-and-forget: the work is queued on the dedicated thread and this method returns
			// at once. Faults never reach the caller.
			AsyncExecute(() => ExecuteUnaryOneWayCore(name, request, context));
		}

		private void ExecuteUnaryOneWayCore<TRequest>(string name, TRequest request, ClientCallContext context) where TRequest : class
		{
			// Re-checked when the queued work runs, because the state may have changed since it
			// was queued.
			if (_envelope.State.IsNotAvailable())
				return;

			AsyncUnaryCall<ParametersWrapper> call = null;
			try
			{
				// Opens synchronously, since this code already runs on the executor's thread.
				if (_envelope.NeedOpen)
					S_OpenChannel(context.Client);

				Method<TRequest, ParametersWrapper> method = _storage.GetMethod<TRequest, ParametersWrapper>(name, MethodType.Unary);
				call = CallInvoker.AsyncUnaryCall(method, null, _envelope.GetContext(context), request);
				// Wait blocks the executor thread until the response arrives and the fault
				// handling inside the lambda ends. Exceptions out of Wait come wrapped in
				// AggregateException and fall to the bare catch, so the RpcException handler below
				// serves only the open and call-start steps.
				Task.Run(
						async () =>
						{
							try
							{
								await call.ResponseAsync.ConfigureAwait(false);
							}
							catch (RpcException ex)
							{
								// On a keep-alive fault the lambda reopens and, if allowed, runs
								// the whole one-way call again inline, inside this task.
								Exception fault = GrpcUtils.TranslateFault(context, ex, false);
								if (SessionKeepAlive(fault))
								{
									S_ReOpen(context);

									if (context.CanRecall())
										ExecuteUnaryOneWayCore(name, request, context);
								}
							}
							catch { /*ignore*/ }
							finally
							{
								call.Dispose();
							}
						}, context.CancellationToken)
					.Wait();
			}
			catch (RpcException ex)
			{
				// A failure before the call started only restores the envelope, and only for a
				// connection-lost fault with KeepAlive set. It never retries.
				if (GrpcUtils.TranslateFault(context, ex, false) is ServiceConnectionLostException { KeepAlive: true })
				{
					lock (_envelope.ConnectSync)
						_envelope.Restore();
				}
			}
			catch { /*ignore*/ }
			finally
			{
				call?.Dispose();
			}
		}

		protected void ExecuteUnaryOneWayRequest<TRequest>(string name, ParametersWrapper<TRequest> request, ClientCallContext context)
		{
			// Wrapped-request twin of ExecuteUnaryOneWay, also queued on the dedicated executor.
			AsyncExecute(() => ExecuteUnaryOneWayCoreRequest(name, request, context));
		}

		private void ExecuteUnaryOneWayCoreRequest<TRequest>(string name, ParametersWrapper<TRequest> request, ClientCallContext context)
		{
			// Same state check as the unwrapped one-way call, made when the queued work actually
			// runs.
			if (_envelope.State.IsNotAvailable())
				return;

			AsyncUnaryCall<ParametersWrapper> call = null;

			try
			{
				if (_envelope.NeedOpen)
					S_OpenChannel(context.Client);

				Method<ParametersWrapper<TRequest>, ParametersWrapper> method = _storage.GetRequestWrapperMethod<TRequest, ParametersWrapper>(name, MethodType.Unary);
				call = CallInvoker.AsyncUnaryCall(method, null, _envelope.GetContext(context), request);
				// Blocks the executor thread the same way as the unwrapped one-way call.
				Task.Run(
						async () =>
						{
							try
							{
								await call.ResponseAsync.ConfigureAwait(false);
							}
							catch (RpcException ex)
							{
								Exception fault = GrpcUtils.TranslateFault(context, ex, false);
								if (SessionKeepAlive(fault))
								{
									S_ReOpen(context);

									if (context.CanRecall())
										ExecuteUnaryOneWayCore(name, request, context);
								}
							}
							catch { /*ignore*/ }
							finally
							{
								call.Dispose();
							}
						}, context.CancellationToken)
					.Wait();
			}
			catch (RpcException ex)
			{
				// Like the unwrapped variant, it only restores the envelope and does not retry.
				if (GrpcUtils.TranslateFault(context, ex, false) is ServiceConnectionLostException { KeepAlive: true })
				{
					lock (_envelope.ConnectSync)
						_envelope.Restore();
				}
			}
			catch { /*ignore*/ }
			finally
			{
				call?.Dispose();
			}
		}

		private static bool SessionKeepAlive(Exception fault)
		{
			// True only when the KeepAlive flag is set. For example, a
			// ServiceConnectionLostException with KeepAlive false returns false, and the unary
			// callers then throw it without reopening.
			return fault is ServiceConnectionLostException { KeepAlive: true } || fault is SessionExpiredException { KeepAlive: true };
		}

		#endregion

		#region Stream methods

		/// <summary>
		/// Выполнить ClientStreaming
		/// </summary>
		protected StreamingCall<TRequest, TResponse> ExecuteClientStreaming<TRequest, TResponse>(string name, ClientCallContext context) where TRequest : class where TResponse : class
		{
			// The helper receives the local factory, not a started call, so when the call is
			// created rests with the helper. The factory reads the envelope context at the moment
			// it runs.
			return new GrpcStreamingCall<TRequest, TResponse>(context, _envelope, Executor);

			AsyncClientStreamingCall<ParametersWrapper<TRequest>, TResponse> Executor()
			{
				Method<ParametersWrapper<TRequest>, TResponse> method = _storage.GetRequestWrapperMethod<TRequest, TResponse>(name, MethodType.ClientStreaming);
				return CallInvoker.AsyncClientStreamingCall(method, null, _envelope.GetContext(context));
			}
		}

		/// <summary>
		/// Выполнить ClientStreaming
		/// </summary>
		protected StreamingCall<TRequest, TResponse> ExecuteClientStreamingWrapper<TRequest, TResponse>(string name, ClientCallContext context)
		{
			// Same as ExecuteClientStreaming, except the reply is also wrapped, which is why a
			// different helper type is used.
			return new GrpcStreamingWrapperCall<TRequest, TResponse>(context, _envelope, Executor);

			AsyncClientStreamingCall<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>> Executor()
			{
				Method<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>> method = _storage.GetWrapperMethod<TRequest, TResponse>(name, MethodType.ClientStreaming);
				return CallInvoker.AsyncClientStreamingCall(method, null, _envelope.GetContext(context));
			}
		}

		/// <summary>
		/// Выполнить ServerStreaming
		/// </summary>
		protected ValueTask<ResponseReader<TResponse>> ExecuteServerStreaming<TRequest, TResponse>(string name, TRequest request, ClientCallContext context) where TRequest : class
		{
			// Returns an already-completed ValueTask around a reader that owns the call factory.
			// The plain request is paired with a wrapped reply.
			return new ValueTask<ResponseReader<TResponse>>(new GrpcServerStreamingResponseWrapperReader<TResponse>(context, _envelope, Executor));

			AsyncServerStreamingCall<ParametersWrapper<TResponse>> Executor()
			{
				Method<TRequest, ParametersWrapper<TResponse>> method = _storage.GetResponseWrapperMethod<TRequest, TResponse>(name, MethodType.ServerStreaming);
				return CallInvoker.AsyncServerStreamingCall(method, null, _envelope.GetContext(context), request);
			}
		}

		/// <summary>
		/// Выполнить ServerStreaming
		/// </summary>
		protected ValueTask<ResponseReader<TResponse>> ExecuteServerStreamingWrapper<TRequest, TResponse>(string name, ParametersWrapper<TRequest> request, ClientCallContext context)
		{
			// Same reader type as ExecuteServerStreaming; only the wrapped request and method
			// lookup differ.
			return new ValueTask<ResponseReader<TResponse>>(new GrpcServerStreamingResponseWrapperReader<TResponse>(context, _envelope, Executor));

			AsyncServerStreamingCall<ParametersWrapper<TResponse>> Executor()
			{
				Method<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>> method = _storage.GetWrapperMethod<TRequest, TResponse>(name, MethodType.ServerStreaming);
				return CallInvoker.AsyncServerStreamingCall(method, null, _envelope.GetContext(context), request);
			}
		}

		/// <summary>
		/// Выполнить DuplexStreaming
		/// </summary>
		protected DuplexStreamingCall<TRequest, TResponse> ExecuteDuplexStreaming<TRequest, TResponse>(string name, ClientCallContext context)
		{
			// Both directions carry wrappers; Create receives the factory and builds the call
			// object.
			return GrpcDuplexStreamingCall<TRequest, TResponse>.Create(context, _envelope, Executor);

			AsyncDuplexStreamingCall<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>> Executor()
			{
				Method<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>> method = _storage.GetWrapperMethod<TRequest, TResponse>(name, MethodType.DuplexStreaming);
				return CallInvoker.AsyncDuplexStreamingCall(method, null, _envelope.GetContext(context));
			}
		}

		#endregion

		#region Callback methods

		protected INotifyArgs ExecuteNotify<TResponse>(string name, ServiceClient client, Action<TResponse> raiseAction)
		{
			// Starts the receive loop at once and records its task. The returned args go into the
			// list S_OpenCore passes to _readNotifyAction, which the open methods poll for
			// Running.
			var notifyArgs = new NotifyArgs<TResponse>(name, client, _envelope, raiseAction, Executor);

			Task task = notifyArgs.ReceiveNotify();
			StartNotify(task);

			return notifyArgs;

			(AsyncServerStreamingCall<ParametersWrapper<TResponse>> Call, CancellationToken CancellationToken) Executor()
			{
				// The token is read each time the factory runs and returned with the call, so
				// every stream uses the token that was current when it started.
				CancellationToken cancellationToken = _envelope.NotifyCancellationToken;
				Method<ParametersWrapper, ParametersWrapper<TResponse>> method = _storage.GetResponseWrapperMethod<ParametersWrapper, TResponse>(name, MethodType.ServerStreaming);
				return (CallInvoker.AsyncServerStreamingCall(method, null, _envelope.GetNotifyContext(cancellationToken), ParametersWrapper.Instance), cancellationToken);
			}
		}

		protected INotifyArgs ExecuteNotifyAction(string name, ServiceClient client, Action raiseAction)
		{
			// Same as ExecuteNotify, for notifications without a payload, so the reply is a plain
			// ParametersWrapper.
			var notifyArgs = new NotifyArgs(name, client, _envelope, raiseAction, Executor);

			Task task = notifyArgs.ReceiveNotify();
			StartNotify(task);

			return notifyArgs;

			(AsyncServerStreamingCall<ParametersWrapper> Call, CancellationToken CancellationToken) Executor()
			{
				CancellationToken cancellationToken = _envelope.NotifyCancellationToken;
				Method<ParametersWrapper, ParametersWrapper> method = _storage.GetMethod<ParametersWrapper, ParametersWrapper>(name, MethodType.ServerStreaming);
				AsyncServerStreamingCall<ParametersWrapper> call = CallInvoker.AsyncServerStreamingCall(method, null, _envelope.GetNotifyContext(cancellationToken), ParametersWrapper.Instance);
				return (call, cancellationToken);
			}
		}

		protected INotifyArgs ExecuteFeedback<TRequest, TResponse>(string name, ServiceClient client, Func<TRequest, ValueTask<TResponse>> raiseAction)
		{
			// Duplex callback: the server streams TRequest values to the client, and the client
			// answers through raiseAction with TResponse. That is why the method's type arguments
			// are swapped.
			var notifyArgs = new FeedbackArgs<TRequest, TResponse>(name, client, _envelope, raiseAction, Executor);

			Task task = notifyArgs.ReceiveNotify();
			StartNotify(task);

			return notifyArgs;

			(AsyncDuplexStreamingCall<ParametersWrapper<TResponse>, ParametersWrapper<TRequest>> Call, CancellationToken CancellationToken) Executor()
			{
				CancellationToken cancellationToken = _envelope.NotifyCancellationToken;
				// The client-side write type is TResponse and the read type is TRequest, the
				// reverse of the Execute methods.
				Method<ParametersWrapper<TResponse>, ParametersWrapper<TRequest>> method = _storage.GetWrapperMethod<TResponse, TRequest>(name, MethodType.DuplexStreaming);
				return (CallInvoker.AsyncDuplexStreamingCall(method, null, _envelope.GetNotifyContext(cancellationToken)), cancellationToken);
			}
		}

		#endregion

		#region Messages

		protected ValueTask ExecuteRequestMessage(string name, Stream stream, ClientCallContext context)
		{
			// Sends the stream's bytes as a client stream of byte-segment wrappers; the server's
			// empty reply only confirms completion.
			return ClientMessages.WriteAsync(context, _envelope, stream, Executor);

			AsyncClientStreamingCall<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper> Executor()
			{
				Method<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper> method = _storage.GetRequestWrapperMethod<ArraySegment<byte>, ParametersWrapper>(name, MethodType.ClientStreaming);
				return CallInvoker.AsyncClientStreamingCall(method, null, _envelope.GetContext(context));
			}
		}

		protected ValueTask ExecuteRequestMessage<TRequest>(string name, TRequest request, Stream stream, ClientCallContext context)
		{
			// The typed request travels with the stream contents inside GrpcMessage items.
			return ClientMessages.WriteAsync(context, _envelope, request, stream, Executor);

			AsyncClientStreamingCall<GrpcMessage<TRequest>, ParametersWrapper> Executor()
			{
				Method<GrpcMessage<TRequest>, ParametersWrapper> method = _storage.GetMethod<GrpcMessage<TRequest>, ParametersWrapper>(name, MethodType.ClientStreaming);
				return CallInvoker.AsyncClientStreamingCall(method, null, _envelope.GetContext(context));
			}
		}

		protected ValueTask<TResponse> ExecuteRequestMessage<TResponse>(string name, Stream stream, ClientCallContext context)
		{
			// Stream upload whose wrapped reply is unwrapped into a TResponse by ClientMessages.
			return ClientMessages.WriteAsync<TResponse>(context, _envelope, stream, Executor);

			AsyncClientStreamingCall<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper<TResponse>> Executor()
			{
				Method<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper<TResponse>> method = _storage.GetWrapperMethod<ArraySegment<byte>, TResponse>(name, MethodType.ClientStreaming);
				return CallInvoker.AsyncClientStreamingCall(method, null, _envelope.GetContext(context));
			}
		}

		protected ValueTask<TResponse> ExecuteRequestMessage<TRequest, TResponse>(string name, TRequest request, Stream stream, ClientCallContext context)
		{
			// Typed request plus stream upload; the reply wrapper is resolved through
			// GetResponseWrapperMethod.
			return ClientMessages.WriteAsync<TRequest, TResponse>(context, _envelope, request, stream, Executor);

			AsyncClientStreamingCall<GrpcMessage<TRequest>, ParametersWrapper<TResponse>> Executor()
			{
				Method<GrpcMessage<TRequest>, ParametersWrapper<TResponse>> method = _storage.GetResponseWrapperMethod<GrpcMessage<TRequest>, TResponse>(name, MethodType.ClientStreaming);
				return CallInvoker.AsyncClientStreamingCall(method, null, _envelope.GetContext(context));
			}
		}

		protected ValueTask<Stream> ExecuteResponseMessage(string name, ClientCallContext context)
		{
			// Returns a readable stream fed by a server stream of byte segments. The call is
			// created through the factory held by the stream.
			return new ValueTask<Stream>(new ServerCallByteResponseStream(_envelope, context, Executor));

			AsyncServerStreamingCall<ParametersWrapper<ArraySegment<byte>>> Executor()
			{
				Method<ParametersWrapper, ParametersWrapper<ArraySegment<byte>>> method = _storage.GetResponseWrapperMethod<ParametersWrapper, ArraySegment<byte>>(name, MethodType.ServerStreaming);
				return CallInvoker.AsyncServerStreamingCall(method, null, _envelope.GetContext(context), ParametersWrapper.Instance);
			}
		}

		protected ValueTask<Stream> ExecuteResponseMessage<TRequest>(string name, TRequest request, ClientCallContext context)
		{
			// The request is wrapped here, inside the factory, each time the call is created.
			return new ValueTask<Stream>(new ServerCallByteResponseStream(_envelope, context, Executor));

			AsyncServerStreamingCall<ParametersWrapper<ArraySegment<byte>>> Executor()
			{
				Method<ParametersWrapper<TRequest>, ParametersWrapper<ArraySegment<byte>>> method = _storage.GetWrapperMethod<TRequest, ArraySegment<byte>>(name, MethodType.ServerStreaming);
				return CallInvoker.AsyncServerStreamingCall(method, null, _envelope.GetContext(context), new ParametersWrapper<TRequest>(request));
			}
		}

		protected ValueTask<Message<TResponse>> ExecuteResponseMessage<TResponse>(string name, ClientCallContext context)
		{
			// Server stream of GrpcMessage items, exposed to the caller as a Message<TResponse>.
			return new ValueTask<Message<TResponse>>(new ServerCallResponseMessage<TResponse>(_envelope, context, Executor));

			AsyncServerStreamingCall<GrpcMessage<TResponse>> Executor()
			{
				Method<ParametersWrapper, GrpcMessage<TResponse>> method = _storage.GetMethod<ParametersWrapper, GrpcMessage<TResponse>>(name, MethodType.ServerStreaming);
				return CallInvoker.AsyncServerStreamingCall(method, null, _envelope.GetContext(context), ParametersWrapper.Instance);
			}
		}

		protected ValueTask<Message<TResponse>> ExecuteResponseMessage<TRequest, TResponse>(string name, TRequest request, ClientCallContext context)
		{
			// Typed request, wrapped inside the factory, with a message-shaped reply.
			return new ValueTask<Message<TResponse>>(new ServerCallResponseMessage<TResponse>(_envelope, context, Executor));

			AsyncServerStreamingCall<GrpcMessage<TResponse>> Executor()
			{
				Method<ParametersWrapper<TRequest>, GrpcMessage<TResponse>> method = _storage.GetRequestWrapperMethod<TRequest, GrpcMessage<TResponse>>(name, MethodType.ServerStreaming);
				return CallInvoker.AsyncServerStreamingCall(method, null, _envelope.GetContext(context), new ParametersWrapper<TRequest>(request));
			}
		}

		protected ValueTask<Stream> ExecuteDuplexMessage(string name, Stream stream, ClientCallContext context)
		{
			// Duplex byte exchange: the caller's stream is written out, and a stream of the
			// server's bytes is returned.
			return ClientMessages.WriteAsync(context, _envelope, stream, Executor);

			AsyncDuplexStreamingCall<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper<ArraySegment<byte>>> Executor()
			{
				Method<ParametersWrapper<ArraySegment<byte>>, ParametersWrapper<ArraySegment<byte>>> method = _storage.GetWrapperMethod<ArraySegment<byte>, ArraySegment<byte>>(name, MethodType.DuplexStreaming);
				return CallInvoker.AsyncDuplexStreamingCall(method, null, _envelope.GetContext(context));
			}
		}

		protected ValueTask<Stream> ExecuteDuplexMessage<TRequest>(string name, TRequest request, Stream stream, ClientCallContext context)
		{
			// Typed request plus outgoing stream; the server's reply comes back as raw byte
			// segments.
			return ClientMessages.WriteAsync(context, _envelope, request, stream, Executor);

			AsyncDuplexStreamingCall<GrpcMessage<TRequest>, ParametersWrapper<ArraySegment<byte>>> Executor()
			{
				Method<GrpcMessage<TRequest>, ParametersWrapper<ArraySegment<byte>>> method = _storage.GetResponseWrapperMethod<GrpcMessage<TRequest>, ArraySegment<byte>>(name, MethodType.DuplexStreaming);
				return CallInvoker.AsyncDuplexStreamingCall(method, null, _envelope.GetContext(context));
			}
		}

		protected ValueTask<Message<TResponse>> ExecuteDuplexMessage<TResponse>(string name, Stream stream, ClientCallContext context)
		{
			// Outgoing byte stream paired with a reply of message-shaped items.
			return ClientMessages.WriteAsync<TResponse>(context, _envelope, stream, Executor);

			AsyncDuplexStreamingCall<ParametersWrapper<ArraySegment<byte>>, GrpcMessage<TResponse>> Executor()
			{
				Method<ParametersWrapper<ArraySegment<byte>>, GrpcMessage<TResponse>> method = _storage.GetRequestWrapperMethod<ArraySegment<byte>, GrpcMessage<TResponse>>(name, MethodType.DuplexStreaming);
				return CallInvoker.AsyncDuplexStreamingCall(method, null, _envelope.GetContext(context));
			}
		}

		protected ValueTask<Message<TResponse>> ExecuteDuplexMessage<TRequest, TResponse>(string name, TRequest request, Stream stream, ClientCallContext context)
		{
			// Both directions use GrpcMessage items, so the plain GetMethod lookup is used without
			// wrappers.
			return ClientMessages.WriteAsync<TRequest, TResponse>(context, _envelope, request, stream, Executor);

			AsyncDuplexStreamingCall<GrpcMessage<TRequest>, GrpcMessage<TResponse>> Executor()
			{
				Method<GrpcMessage<TRequest>, GrpcMessage<TResponse>> method = _storage.GetMethod<GrpcMessage<TRequest>, GrpcMessage<TResponse>>(name, MethodType.DuplexStreaming);
				return CallInvoker.AsyncDuplexStreamingCall(method, null, _envelope.GetContext(context));
			}
		}

		#endregion
	}
}
