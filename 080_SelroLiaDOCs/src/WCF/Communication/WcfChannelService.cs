/*
 * Hosts a service implementation that is loaded by name, and runs each incoming WCF operation on
 * it, turning every failure into a SOAP fault. Each Execute helper builds a WcfServerCallContext
 * for the request and awaits the supplied handler delegate. It converts any exception from the
 * handler through BuildFault, and in its finally block it clears the request's cancellation mark
 * and disposes the context. Client-streamed parts arrive separately through AppendPart and are
 * kept per request id in _readers until GetReader hands that same reader to the handler, and a
 * one-minute timer drops readers that report expiry. Server-streamed results go out through a
 * WcfResponseWriter that polls IsCancelled, and CancelRequest sets the flag it polls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Timers;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.RPC.Errors;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Communication
{
	/// <summary>
	/// Abstract base for a concrete WCF service whose work is done by an instance of
	/// TServiceServer. Each request id maps to at most one reader and one cancellation flag at a
	/// time.
	/// </summary>
	public abstract class WcfChannelService<TServiceServer> : ChannelService, IWcfServer, IDisposable
		where TServiceServer : ServiceServer
	{
		/// <summary>
		/// Created only when the service has request-streaming operations and null otherwise, which
		/// is why Dispose uses a null-conditional call on it.
		/// </summary>
		private readonly Timer _timer;
		/// <summary>
		/// The service instance created by reflection in the constructor; BuildFault also uses it
		/// to log errors and to translate exceptions.
		/// </summary>
		protected readonly TServiceServer _channel;
		/// <summary>
		/// Written only inside the lock on _disposeSync, so the body of Dispose runs at most once
		/// even when it is called from several threads.
		/// </summary>
		private bool _isDisposed;
		/// <summary>
		/// Readers for client-streamed requests, keyed by request id. An entry is created lazily by
		/// the first AppendPart or GetReader call for that id, and is removed by RemoveReader, by
		/// the streaming helpers' finally blocks, or by the expiry sweep.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, IWcfRequestReader> _readers = new();
		/// <summary>
		/// Only the presence of a key matters, and the stored value is always true. CancelRequest
		/// adds an id and Complete removes it.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, bool> _cancelledRequests = new();
		private readonly object _disposeSync = new();

		protected WcfChannelService(string assembly, string type, bool hasRequestStreamingOperations)
		{
			// A null assembly from the loader falls through the null-conditional to the same
			// exception as a missing type, because GetType is called with throwOnError set to
			// false.
			var assemblyInstance = AssemblyLoader.LoadAssembly(assembly);
			var classType = assemblyInstance?.GetType(type, false) ?? throw new InvalidOperationException($"Not loaded assembly: {assembly} type: {type}");
			// Activator.CreateInstance needs a public parameterless constructor; if the created
			// object is not a TServiceServer, the cast throws InvalidCastException.
			_channel = (TServiceServer)Activator.CreateInstance(classType);

			if (hasRequestStreamingOperations)
			{
				// The interval is 60 000 ms. A System.Timers.Timer repeats by default and raises
				// Elapsed on a thread-pool thread, so the sweep can run at the same time as
				// request handling.
				_timer = new Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);

				_timer.Elapsed += Timer_Elapsed;
				_timer.Start();
			}
		}

		ServiceServer IWcfServer.Channel => _channel;

		public event Action<Guid> OnRequestCancelled;

		/// <summary>
		/// Removes every reader whose IsExpired returns true. Keys are gathered in a first pass and
		/// removed in a second; enumerating a ConcurrentDictionary tolerates concurrent changes but
		/// gives no fixed snapshot.
		/// </summary>
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The list is allocated only when the first expired reader is found, so a sweep that
			// finds nothing allocates nothing.
			List<Guid> removeList = null;

			foreach (var pair in _readers)
			{
				if (pair.Value.IsExpired())
				{
					(removeList ??= new List<Guid>()).Add(pair.Key);
				}
			}

			if (removeList is null)
			{
				return;
			}

			foreach (var id in removeList)
			{
				// TryRemove does nothing if RemoveReader has already taken the id out in the
				// meantime.
				_readers.TryRemove(id, out _);
			}
		}

		/// <summary>
		/// Maps an exception to the fault returned to the WCF client. Example: an
		/// InvalidOperationException for which OnError returns null is not logged and becomes a
		/// FaultException&lt;ServiceError&gt; built from new ServiceError(methodName). A
		/// ServiceDetailException keeps its own ServiceError.
		/// </summary>
		protected FaultException BuildFault(Exception exception, string methodName)
		{
			// A fault that is already built, including a FaultException<ServiceError> from an
			// earlier BuildFault, is logged and passed through unchanged, so it is never wrapped a
			// second time.
			if (exception is FaultException faultException)
			{
				_channel.LogError(exception);
				return faultException;
			}

			// The service's OnError hook may translate any other exception into a
			// ServiceDetailException; a null result means no detail is available.
			var serviceDetailException = exception as ServiceDetailException ?? _channel.OnError(exception, methodName);

			// Logging happens only when a detail exception exists.
			if (serviceDetailException is not null)
			{
				_channel.LogError(exception);
			}

			var serviceError = serviceDetailException?.ServiceError ?? new ServiceError(methodName);

			// The error's Type string serves as both the fault reason and the fault code. The
			// final null argument means no action is given.
			return new FaultException<ServiceError>(serviceError, new FaultReason(serviceError.Type), new FaultCode(serviceError.Type), null);
		}

		/// <summary>
		/// Builds the fault for a null request message through the normal path, so OnError sees an
		/// ArgumentNullException whose parameter name is message.
		/// </summary>
		private FaultException BuildMessageNullFault(string methodName)
		{
			return BuildFault(new ArgumentNullException("message"), methodName);
		}

		/// <summary>
		/// Passed as a method group into each WcfResponseWriter, so a server stream can check
		/// cancellation for its own request id.
		/// </summary>
		public bool IsCancelled(Guid requestId)
		{
			return _cancelledRequests.TryGetValue(requestId, out _);
		}

		/// <summary>
		/// Every Execute helper calls this in its finally block, so a cancellation mark set while a
		/// request runs is cleared once its handler finishes or faults.
		/// </summary>
		protected void Complete(Guid requestId)
		{
			_cancelledRequests.TryRemove(requestId, out _);
		}

		/// <summary>
		/// The flag is stored before the event fires, so an OnRequestCancelled handler that calls
		/// IsCancelled already sees true. Cancelling the same id twice only overwrites the entry.
		/// </summary>
		protected void CancelRequest(Guid requestId)
		{
			_cancelledRequests[requestId] = true;
			OnRequestCancelled?.Invoke(requestId);
		}

		/// <summary>
		/// Double-checked locking. The test outside the lock skips locking once the object is
		/// disposed, and the test inside the lock stops a second concurrent caller from disposing
		/// again.
		/// </summary>
		public void Dispose()
		{
			if (!_isDisposed)
			{
				lock (_disposeSync)
				{
					if (!_isDisposed)
					{
						_isDisposed = true;
						// The timer is disposed before the channel.
						_timer?.Dispose();

						if (_channel is not IDisposable toDispose)
						{
							return;
						}

						// A failure while disposing the channel is logged through the channel
						// itself instead of being thrown from Dispose.
						try
						{
							toDispose.Dispose();
						}
						catch (Exception e)
						{
							// If logging throws as well, that second exception is swallowed, so an
							// exception from the channel's Dispose never leaves this method.
							try
							{
								_channel.LogError(e);
							}
							catch
							{
								// ignored
							}
						}
					}
				}
			}

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Stores one incoming part of a client stream. Parts can arrive before the handler asks
		/// for its reader, so the reader is created here when needed. Under a race GetOrAdd may run
		/// the factory twice, but it keeps only one reader.
		/// </summary>
		protected void AppendPart<TRequest>(Guid requestId, int partIndex, TRequest request)
		{
			// The reader gets this service as its owner. The part index is passed through exactly
			// as it was sent, so putting the parts in order is the reader's job.
			_readers.GetOrAdd(requestId, id => new WcfRequestReader<TRequest>(id, this)).AppendPart(partIndex, request);
		}

		/// <summary>
		/// Returns the reader for a client stream once the total number of parts is known.
		/// </summary>
		protected WcfRequestReader<TRequest> GetReader<TRequest>(int partCount, Guid requestId)
		{
			// A partCount of zero or less means nothing was streamed. A fresh reader with no owner
			// is returned and is not registered in _readers.
			if (partCount <= 0)
			{
				return new WcfRequestReader<TRequest>(requestId, null);
			}

			// This is the same reader that AppendPart filled. The cast throws InvalidCastException
			// if the parts were appended with a different TRequest; the caller's try then turns
			// that into a fault.
			var reader = (WcfRequestReader<TRequest>)_readers.GetOrAdd(requestId, id => new WcfRequestReader<TRequest>(id, this));
			// Passes the expected total, for example 3 for a stream sent in three parts.
			reader.Complete(partCount);
			return reader;
		}

		/// <summary>
		/// Removing an id that is not present does nothing, so a repeated call has no effect.
		/// </summary>
		public void RemoveReader(Guid requestId)
		{
			_readers.TryRemove(requestId, out _);
		}

		/// <summary>
		/// Runs a unary handler that takes only the context. The context is created outside the
		/// try, so an exception from its constructor reaches the caller unconverted; anything
		/// thrown by the handler becomes a fault.
		/// </summary>
		protected async Task ExecuteUnary(Func<ServerCallContext, ValueTask> call, OperationData data, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this);

			try
			{
				// Because of ConfigureAwait(false), the continuation, including the finally block,
				// may run on any thread instead of a captured context.
				await call(context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				// Cleanup order is the same on success and on fault: the cancellation mark is
				// cleared first, then the context is disposed.
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Same pattern as the void form, except that the handler's result is returned as the
		/// operation's reply.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<TResponse>(Func<ServerCallContext, ValueTask<TResponse>> call, OperationData data, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this);

			try
			{
				return await call(context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				// The fault is thrown from inside the catch, so the finally block below still runs
				// before the caller sees it.
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Overloads that take items pass each item both into the context and to the handler, in
		/// the same order.
		/// </summary>
		protected async Task ExecuteUnary<T1>(Func<T1, ServerCallContext, ValueTask> call, OperationData data, T1 item1, string operationName)
		{
			// item1 is given to the context as well as to the handler.
			var context = new WcfServerCallContext(operationName, data, this, item1);

			try
			{
				await call(item1, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Example: ExecuteUnary&lt;int, string&gt;(handler, data, 5, name) awaits handler(5,
		/// context) and returns its string. If the handler throws, the fault from BuildFault is
		/// thrown instead.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, TResponse>(Func<T1, ServerCallContext, ValueTask<TResponse>> call, OperationData data, T1 item1, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1);

			try
			{
				return await call(item1, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Two-item form; the items reach the context and the handler in the order item1, item2.
		/// </summary>
		protected async Task ExecuteUnary<T1, T2>(Func<T1, T2, ServerCallContext, ValueTask> call, OperationData data, T1 item1, T2 item2, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2);

			try
			{
				await call(item1, item2, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Returning two-item form; the reply comes straight from the awaited handler.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, T2, TResponse>(Func<T1, T2, ServerCallContext, ValueTask<TResponse>> call, OperationData data, T1 item1, T2 item2, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2);

			try
			{
				return await call(item1, item2, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Three-item form; only the number of items passed differs from the forms above.
		/// </summary>
		protected async Task ExecuteUnary<T1, T2, T3>(Func<T1, T2, T3, ServerCallContext, ValueTask> call, OperationData data, T1 item1, T2 item2, T3 item3, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3);

			try
			{
				await call(item1, item2, item3, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				// Complete runs even when the fault was thrown, so a cancellation raised during
				// the call does not outlive it.
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Returning three-item form.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, T2, T3, TResponse>(Func<T1, T2, T3, ServerCallContext, ValueTask<TResponse>> call, OperationData data, T1 item1, T2 item2, T3 item3, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3);

			try
			{
				return await call(item1, item2, item3, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Four-item form; the parameter list is only wrapped across lines, and the behaviour is
		/// unchanged.
		/// </summary>
		protected async Task ExecuteUnary<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ServerCallContext, ValueTask> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4);

			try
			{
				await call(item1, item2, item3, item4, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				// The id cleared here is data.RequestId, so a CancelRequest call for this
				// operation must use that same id.
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Returning four-item form.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, TResponse>(
			Func<T1, T2, T3, T4, ServerCallContext, ValueTask<TResponse>> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4);

			try
			{
				return await call(item1, item2, item3, item4, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Five-item form.
		/// </summary>
		protected async Task ExecuteUnary<T1, T2, T3, T4, T5>(
			Func<T1, T2, T3, T4, T5, ServerCallContext, ValueTask> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5);

			try
			{
				await call(item1, item2, item3, item4, item5, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				// Any exception type is caught, so the client always receives a FaultException
				// rather than a raw exception.
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Returning five-item form.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, TResponse>(
			Func<T1, T2, T3, T4, T5, ServerCallContext, ValueTask<TResponse>> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5);

			try
			{
				return await call(item1, item2, item3, item4, item5, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Six-item form.
		/// </summary>
		protected async Task ExecuteUnary<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ServerCallContext, ValueTask> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6);

			try
			{
				await call(item1, item2, item3, item4, item5, item6, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				// Complete runs before context.Dispose, so the cancellation mark is already gone
				// when the context is torn down.
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Returning six-item form.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, TResponse>(
			Func<T1, T2, T3, T4, T5, T6, ServerCallContext, ValueTask<TResponse>> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6);

			try
			{
				return await call(item1, item2, item3, item4, item5, item6, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Seven-item form.
		/// </summary>
		protected async Task ExecuteUnary<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, ServerCallContext, ValueTask> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7);

			try
			{
				await call(item1, item2, item3, item4, item5, item6, item7, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Returning seven-item form.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, TResponse>(
			Func<T1, T2, T3, T4, T5, T6, T7, ServerCallContext, ValueTask<TResponse>> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7);

			try
			{
				return await call(item1, item2, item3, item4, item5, item6, item7, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Eight-item form.
		/// </summary>
		protected async Task ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, ServerCallContext, ValueTask> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8);

			try
			{
				await call(item1, item2, item3, item4, item5, item6, item7, item8, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Returning eight-item form.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, TResponse>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, ServerCallContext, ValueTask<TResponse>> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8);

			try
			{
				return await call(item1, item2, item3, item4, item5, item6, item7, item8, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Nine-item form.
		/// </summary>
		protected async Task ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ServerCallContext, ValueTask> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9);

			try
			{
				await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Returning nine-item form.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResponse>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ServerCallContext, ValueTask<TResponse>> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9);

			try
			{
				return await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Ten-item form.
		/// </summary>
		protected async Task ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ServerCallContext, ValueTask> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10);

			try
			{
				await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Returning ten-item form.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResponse>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ServerCallContext, ValueTask<TResponse>> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10);

			try
			{
				return await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Eleven-item form.
		/// </summary>
		protected async Task ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ServerCallContext, ValueTask> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11);

			try
			{
				await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Returning eleven-item form.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResponse>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ServerCallContext, ValueTask<TResponse>> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11);

			try
			{
				return await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Twelve-item form, the largest unary arity offered here; a handler with more arguments
		/// has no matching overload.
		/// </summary>
		protected async Task ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ServerCallContext, ValueTask> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12);

			try
			{
				await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Returning twelve-item form; its cleanup matches every other unary helper.
		/// </summary>
		protected async Task<TResponse> ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResponse>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ServerCallContext, ValueTask<TResponse>> call, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12);

			try
			{
				return await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Runs a handler that consumes a client stream and returns one response. The reader is
		/// found through GetReader, so parts sent earlier through AppendPart for the same request
		/// id are the ones the handler reads.
		/// </summary>
		protected async Task<TResponse> ExecuteClientStream<TRequest, TResponse>(Func<RequestReader<TRequest>, ServerCallContext, ValueTask<TResponse>> call, int partCount, OperationData data, string operationName)
		{
			// The cast selects the overload that takes an object array and passes null for it,
			// because there are no item arguments.
			var context = new WcfServerCallContext(operationName, data, this, (object[])null);

			try
			{
				// The reader is fetched inside the try, so a bad cast or any other reader failure
				// becomes a fault.
				var reader = GetReader<TRequest>(partCount, data.RequestId);

				return await call(reader, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				// The reader is removed before the cancellation mark is cleared. This happens on
				// both success and fault, so the reader is dropped without waiting for the expiry
				// sweep.
				RemoveReader(data.RequestId);
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Runs a handler that writes a server stream through callbacks and returns the number of
		/// parts the writer reports once the handler completes.
		/// </summary>
		protected async Task<int> ExecuteServerStream<TResponse, TCallback>(Func<ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this);

			try
			{
				// The callback object is cast to IContextChannel inside the try, so a callback of
				// another type gives an InvalidCastException that becomes a fault. callbackCall is
				// the delegate the writer uses to send each part, keyed by request id and part
				// index.
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(writer, context).ConfigureAwait(false);

				// The count is read only after the handler's task completes.
				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// One-item form; item1 comes before the writer in the handler's arguments.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, TResponse, TCallback>(Func<T1, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data, T1 item1, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1);

			try
			{
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Two-item form.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, T2, TResponse, TCallback>(Func<T1, T2, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data, T1 item1, T2 item2, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2);

			try
			{
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, item2, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Three-item form.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, T2, T3, TResponse, TCallback>(Func<T1, T2, T3, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data, T1 item1, T2 item2, T3 item3, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3);

			try
			{
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, item2, item3, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Four-item form.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, T2, T3, T4, TResponse, TCallback>(
			Func<T1, T2, T3, T4, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4);

			try
			{
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, item2, item3, item4, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Five-item form.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, T2, T3, T4, T5, TResponse, TCallback>(
			Func<T1, T2, T3, T4, T5, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5);

			try
			{
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, item2, item3, item4, item5, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Six-item form.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, T2, T3, T4, T5, T6, TResponse, TCallback>(
			Func<T1, T2, T3, T4, T5, T6, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6);

			try
			{
				// Each writer is bound to this request's id, so IsCancelled answers only for this
				// stream.
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, item2, item3, item4, item5, item6, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Seven-item form.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, TResponse, TCallback>(
			Func<T1, T2, T3, T4, T5, T6, T7, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7);

			try
			{
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, item2, item3, item4, item5, item6, item7, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Eight-item form.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, TResponse, TCallback>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8);

			try
			{
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, item2, item3, item4, item5, item6, item7, item8, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Nine-item form.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResponse, TCallback>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9);

			try
			{
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Ten-item form.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResponse, TCallback>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10);

			try
			{
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Eleven-item form.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResponse, TCallback>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11);

			try
			{
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Twelve-item form.
		/// </summary>
		protected async Task<int> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResponse, TCallback>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, OperationData data,
			T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12);

			try
			{
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				// Server-stream helpers create no reader, so their cleanup only clears the
				// cancellation mark and disposes the context.
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Combines the client-stream and server-stream paths: the handler reads the parts
		/// collected for this request and writes its replies through callbacks, and the writer's
		/// part count is returned.
		/// </summary>
		protected async Task<int> ExecuteDuplexStream<TRequest, TResponse, TCallback>(Func<RequestReader<TRequest>, ResponseWriter<TResponse>, ServerCallContext, ValueTask> call, Action<Guid, int, TResponse> callbackCall, TCallback callback, int partCount, OperationData data,
			string operationName)
		{
			var context = new WcfServerCallContext(operationName, data, this, (object[])null);

			try
			{
				// The reader comes first; with a partCount of zero or less it is an empty,
				// unregistered reader.
				var reader = GetReader<TRequest>(partCount, data.RequestId);
				var writer = new WcfResponseWriter<TResponse>(data.RequestId, (IContextChannel)callback, callbackCall, IsCancelled);

				await call(reader, writer, context).ConfigureAwait(false);

				return writer.PartCount;
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				// As in ExecuteClientStream, the reader is removed whether the call succeeded or
				// faulted.
				RemoveReader(data.RequestId);
				Complete(data.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Stream-message helpers check for a null message before anything else. That fault is
		/// thrown directly, before a context exists, so no cleanup runs for it.
		/// </summary>
		protected async Task ExecuteRequestMessage(Func<Stream, ServerCallContext, ValueTask> call, StreamRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			var context = new WcfServerCallContext(operationName, message, this);

			try
			{
				await call(message.Stream, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(message.RequestId);
				context.Dispose();
				// The request message is disposed last, after the handler has finished with its
				// Stream.
				message.Dispose();
			}
		}

		/// <summary>
		/// The typed data travels in the message next to its stream, and both are handed to the
		/// handler.
		/// </summary>
		protected async Task ExecuteRequestMessage<TRequest>(Func<TRequest, Stream, ServerCallContext, ValueTask> call, DataStreamRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			// GetData runs before the try, so an exception from it is not converted into a fault
			// by this method.
			var data = message.GetData<TRequest>();
			var context = new WcfServerCallContext(operationName, message, this, data);

			try
			{
				await call(data, message.Stream, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(message.RequestId);
				context.Dispose();
				message.Dispose();
			}
		}

		/// <summary>
		/// Wraps the handler's typed result in a DataResponseMessage.
		/// </summary>
		protected async Task<DataResponseMessage> ExecuteRequestMessage<TResponse>(Func<Stream, ServerCallContext, ValueTask<TResponse>> call, StreamRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			var context = new WcfServerCallContext(operationName, message, this);

			try
			{
				// The serializer choice is read before the handler is awaited, and that same
				// choice is used to build the response.
				var dataSerializer = WcfMessages.GetDataSerializerAlgorithm();
				var response = await call(message.Stream, context).ConfigureAwait(false);

				return DataResponseMessage.Create(response, dataSerializer);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(message.RequestId);
				context.Dispose();
				message.Dispose();
			}
		}

		/// <summary>
		/// Typed request data plus a stream in, typed response out.
		/// </summary>
		protected async Task<DataResponseMessage> ExecuteRequestMessage<TRequest, TResponse>(Func<TRequest, Stream, ServerCallContext, ValueTask<TResponse>> call, DataStreamRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			var data = message.GetData<TRequest>();
			var context = new WcfServerCallContext(operationName, message, this, data);

			try
			{
				var dataSerializer = WcfMessages.GetDataSerializerAlgorithm();
				var response = await call(data, message.Stream, context).ConfigureAwait(false);

				// The response is built with the serializer chosen before the await.
				return DataResponseMessage.Create(response, dataSerializer);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(message.RequestId);
				context.Dispose();
				message.Dispose();
			}
		}

		/// <summary>
		/// The handler returns a stream, which goes back to the client inside a
		/// StreamResponseMessage.
		/// </summary>
		protected async Task<StreamResponseMessage> ExecuteResponseMessage(Func<ServerCallContext, ValueTask<Stream>> call, EmptyRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			var context = new WcfServerCallContext(operationName, message, this);

			try
			{
				var stream = await call(context).ConfigureAwait(false);

				// The returned stream is wrapped, not disposed here, because the response message
				// carries it out.
				return new StreamResponseMessage(stream);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				// Unlike the helpers that take a stream request, the response-message helpers do
				// not dispose their request message.
				Complete(message.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Request data is read from a DataRequestMessage, which carries no stream.
		/// </summary>
		protected async Task<StreamResponseMessage> ExecuteResponseMessage<TRequest>(Func<TRequest, ServerCallContext, ValueTask<Stream>> call, DataRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			var data = message.GetData<TRequest>();
			var context = new WcfServerCallContext(operationName, message, this, data);

			try
			{
				var stream = await call(data, context).ConfigureAwait(false);

				return new StreamResponseMessage(stream);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(message.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// The handler returns a Message&lt;TResponse&gt;, which DataStreamResponseMessage.Create
		/// converts into the reply.
		/// </summary>
		protected async Task<DataStreamResponseMessage> ExecuteResponseMessage<TResponse>(Func<ServerCallContext, ValueTask<Message<TResponse>>> call, EmptyRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			var context = new WcfServerCallContext(operationName, message, this);

			try
			{
				var response = await call(context).ConfigureAwait(false);

				return DataStreamResponseMessage.Create(response);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(message.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Typed request in, Message&lt;TResponse&gt; out; the disposal rules match
		/// ExecuteResponseMessage.
		/// </summary>
		protected async Task<DataStreamResponseMessage> ExecuteResponseMessage<TRequest, TResponse>(Func<TRequest, ServerCallContext, ValueTask<Message<TResponse>>> call, DataRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			var data = message.GetData<TRequest>();
			var context = new WcfServerCallContext(operationName, message, this, data);

			try
			{
				var response = await call(data, context).ConfigureAwait(false);

				return DataStreamResponseMessage.Create(response);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(message.RequestId);
				context.Dispose();
			}
		}

		/// <summary>
		/// Stream in and stream out. The request message is disposed in the finally block, while
		/// the returned stream is passed to the response untouched.
		/// </summary>
		protected async Task<StreamResponseMessage> ExecuteDuplexMessage(Func<Stream, ServerCallContext, ValueTask<Stream>> call, StreamRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			var context = new WcfServerCallContext(operationName, message, this);

			try
			{
				// The handler may still be reading the request stream until this await completes;
				// disposal of the message waits for the finally block.
				var stream = await call(message.Stream, context).ConfigureAwait(false);

				return new StreamResponseMessage(stream);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(message.RequestId);
				context.Dispose();
				message.Dispose();
			}
		}

		/// <summary>
		/// Typed data and a stream in, a stream out.
		/// </summary>
		protected async Task<StreamResponseMessage> ExecuteDuplexMessage<TRequest>(Func<TRequest, Stream, ServerCallContext, ValueTask<Stream>> call, DataStreamRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			var data = message.GetData<TRequest>();
			var context = new WcfServerCallContext(operationName, message, this, data);

			try
			{
				var stream = await call(data, message.Stream, context).ConfigureAwait(false);

				return new StreamResponseMessage(stream);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(message.RequestId);
				context.Dispose();
				message.Dispose();
			}
		}

		/// <summary>
		/// Stream in, typed message out.
		/// </summary>
		protected async Task<DataStreamResponseMessage> ExecuteDuplexMessage<TResponse>(Func<Stream, ServerCallContext, ValueTask<Message<TResponse>>> call, StreamRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			var context = new WcfServerCallContext(operationName, message, this);

			try
			{
				var response = await call(message.Stream, context).ConfigureAwait(false);

				return DataStreamResponseMessage.Create(response);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(message.RequestId);
				context.Dispose();
				message.Dispose();
			}
		}

		/// <summary>
		/// Typed data and a stream in, typed message out; cleanup matches the other duplex-message
		/// forms.
		/// </summary>
		protected async Task<DataStreamResponseMessage> ExecuteDuplexMessage<TRequest, TResponse>(Func<TRequest, Stream, ServerCallContext, ValueTask<Message<TResponse>>> call, DataStreamRequestMessage message, string operationName)
		{
			if (message is null)
			{
				throw BuildMessageNullFault(operationName);
			}

			var data = message.GetData<TRequest>();
			var context = new WcfServerCallContext(operationName, message, this, data);

			try
			{
				var response = await call(data, message.Stream, context).ConfigureAwait(false);

				return DataStreamResponseMessage.Create(response);
			}
			catch (Exception e)
			{
				throw BuildFault(e, operationName);
			}
			finally
			{
				Complete(message.RequestId);
				context.Dispose();
				// The message is disposed only after the response has been created from the
				// handler's result.
				message.Dispose();
			}
		}
	}
}
