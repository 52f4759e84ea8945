/*
 * Wraps the client call overloads declared here in a log record without changing what they return
 * or throw. Each override builds a LogData from the provider's logger, the call context and the
 * string form of each argument, forwards the same delegate, arguments and context to the matching
 * RetryCallHandler overload, stores any exception on the record and rethrows it, then calls
 * Finish. Every overload keeps that order: construct before the try, forward inside it, record in
 * catch, finish in finally. Synchronous overloads finish when the base call returns. Asynchronous
 * ones finish only after the awaited base operation completes or faults.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Client
{
	public partial class LoggingCallHandler : RetryCallHandler
	{
		#region HandleStream

		/// <summary>
		/// Ten-argument call that produces a Stream, with the context as the delegate's last
		/// argument. The record is finished as soon as base returns the Stream. It therefore covers
		/// obtaining the stream, not the time the caller later spends reading it.
		/// </summary>
		public override Stream HandleStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			// The ?. operator turns a null argument into a null entry instead of throwing. A
			// ToString that throws does so here, before the try, so that call never sets Exception
			// and never reaches Finish.
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString());

			try
			{
				// This wrapper adds no retries of its own. Whatever the base does for this request
				// happens inside this single log record.
				return base.HandleStream(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context);
			}
			catch (Exception e)
			{
				// The exception is stored before the finally block runs, so Finish can tell that
				// the call failed.
				log.Exception = e;
				// A bare throw rethrows the same exception object with its original stack trace.
				// Writing throw e would restart the trace at this method.
				throw;
			}
			finally
			{
				// Finish runs on success and on failure alike, so each call that got past LogData
				// construction finishes its record exactly once.
				log.Finish();
			}
		}

		/// <summary>
		/// Asynchronous counterpart of the ten-argument stream call. LogData is built
		/// synchronously, before the first await, so the record starts when the caller invokes this
		/// method rather than when the caller awaits it.
		/// </summary>
		public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString());

			try
			{
				// ConfigureAwait(false) lets the catch and finally continue without the captured
				// synchronization context, so Finish may run on a thread-pool thread. The result
				// is awaited here rather than handed back, so faults that surface during the await
				// reach the catch block.
				return await base.HandleStreamAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				// This point is reached only after the awaited stream task has completed or
				// faulted. The record therefore spans the whole asynchronous operation up to the
				// Stream being produced.
				log.Finish();
			}
		}

		#endregion

		#region Handle

		/// <summary>
		/// Eleven-argument call whose delegate does not take the context. The context is still
		/// given to LogData and to the base. There is no result, so the record only reflects
		/// completion or the stored exception.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			// The eleven strings are passed in parameter order, param1 first, matching the order
			// of the delegate's arguments.
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString());

			try
			{
				base.Handle(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Overload resolution picks this variant when the supplied Action takes eleven values
		/// followed by a ClientCallContext. The logging is identical to the overload above.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString());

			try
			{
				base.Handle(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#region HandleAsync

		#region Func

		/// <summary>
		/// Task-returning variant for eleven arguments. Because the method is async, an exception
		/// thrown synchronously by the base call also ends up in the returned Task instead of
		/// escaping directly to the caller. It is recorded either way.
		/// </summary>
		public override async Task HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString());

			try
			{
				// Awaiting inside the try is what routes asynchronous faults into the catch.
				// Returning the base Task without awaiting would run the finally block, and so
				// Finish, before the operation ended.
				await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// ValueTask variant without the context. The ValueTask from base is awaited exactly once
		/// and not stored, which respects the rule that a ValueTask must not be consumed twice.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString());

			try
			{
				await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// ValueTask variant whose delegate receives the context. A cancellation surfaces as an
		/// OperationCanceledException from the await. It is caught by catch (Exception), recorded
		/// like any other failure and rethrown unchanged.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString());

			try
			{
				await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#endregion

		#region HandleStream

		/// <summary>
		/// Eleven-argument stream call. The returned Stream is neither read nor wrapped here, so
		/// its position and lifetime are left entirely to the caller.
		/// </summary>
		public override Stream HandleStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString());

			try
			{
				// The base result is returned directly from inside the try. The finally block
				// still runs, and Finish is called, before control returns to the caller.
				return base.HandleStream(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Asynchronous eleven-argument stream call. If the awaited task faults, no Stream is
		/// produced and the caller gets the original exception after it has been stored on the
		/// record.
		/// </summary>
		public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString());

			try
			{
				return await base.HandleStreamAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#region Handle

		/// <summary>
		/// Twelve-argument call, the widest arity among these overloads. The record receives twelve
		/// strings in parameter order. Its delegate has no context parameter.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString(), param12?.ToString());

			try
			{
				base.Handle(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Twelve-argument Action that also receives the context. Apart from the delegate's shape,
		/// the steps match the overload above.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString(), param12?.ToString());

			try
			{
				base.Handle(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#region HandleAsync

		#region Func

		/// <summary>
		/// Task-returning twelve-argument call. Finish waits for the returned Task to settle, so a
		/// long-running operation keeps its record open for that whole time.
		/// </summary>
		public override async Task HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString(), param12?.ToString());

			try
			{
				await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// ValueTask twelve-argument variant without context. An already completed ValueTask from
		/// base still goes through the same catch and finally path as a pending one.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString(), param12?.ToString());

			try
			{
				await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// ValueTask twelve-argument variant whose delegate receives the context. Nothing but the
		/// rethrown exception and completion is visible to the caller.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString(), param12?.ToString());

			try
			{
				await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#endregion

		#region HandleStream

		/// <summary>
		/// Twelve-argument stream call. As with the smaller arities, the record ends when the
		/// Stream object is returned.
		/// </summary>
		public override Stream HandleStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString(), param12?.ToString());

			try
			{
				return base.HandleStream(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Asynchronous twelve-argument stream call. The Stream produced by the awaited base call
		/// is returned unchanged.
		/// </summary>
		public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString(), param12?.ToString());

			try
			{
				return await base.HandleStreamAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#region Handle

		/// <summary>
		/// Zero-argument call with a result. LogData gets null where the other overloads pass
		/// argument strings, because there is nothing to convert. The TResult is returned as is and
		/// is never turned into text here, so results do not enter the record through this code.
		/// </summary>
		public override TResult Handle<TResult>(Func<TResult> request, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, null);

			try
			{
				return base.Handle(request, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// The same as the overload above, except that the delegate is given the context.
		/// </summary>
		public override TResult Handle<TResult>(Func<ClientCallContext, TResult> request, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, null);

			try
			{
				return base.Handle(request, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#region HandleAsync

		#region Func

		/// <summary>
		/// Asynchronous zero-argument call with a result. The awaited TResult is returned only
		/// after the try completes, and Finish has already run by the time the caller's await
		/// resumes.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<TResult>(Func<ValueTask<TResult>> request, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, null);

			try
			{
				return await base.HandleAsync(request, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Context-taking form of the asynchronous zero-argument call. A fault from the base
		/// ValueTask is stored and rethrown, and the caller sees the same exception type.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<TResult>(Func<ClientCallContext, ValueTask<TResult>> request, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, null);

			try
			{
				return await base.HandleAsync(request, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#endregion

		#region HandleMessage

		#region Func

		/// <summary>
		/// Call whose delegate always takes the context and yields a Message&lt;TResult&gt;. The
		/// message is returned without being inspected, so its contents are not logged.
		/// </summary>
		public override Message<TResult> HandleMessage<TResult>(Func<ClientCallContext, Message<TResult>> request, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, null);

			try
			{
				return base.HandleMessage(request, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#region Func

		/// <summary>
		/// Asynchronous message variant. The record stays open until the awaited
		/// Message&lt;TResult&gt; is available or the await throws.
		/// </summary>
		public override async ValueTask<Message<TResult>> HandleMessageAsync<TResult>(Func<ClientCallContext, ValueTask<Message<TResult>>> request, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, null);

			try
			{
				return await base.HandleMessageAsync(request, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Single-argument call with a result. One string, or null, goes into the record.
		/// </summary>
		public override TResult Handle<T1, TResult>(Func<T1, TResult> request, T1 param1, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString());

			try
			{
				return base.Handle(request, param1, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// The single argument is converted before the call. A mutable argument changed by the
		/// delegate is therefore logged in its state before the change.
		/// </summary>
		public override TResult Handle<T1, TResult>(Func<T1, ClientCallContext, TResult> request, T1 param1, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString());

			try
			{
				return base.Handle(request, param1, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#region HandleAsync

		#region Func

		/// <summary>
		/// Asynchronous single-argument call with a result, without the context. Only the
		/// argument's text, and not the argument itself, is handed to LogData.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, TResult>(Func<T1, ValueTask<TResult>> request, T1 param1, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// The single-argument asynchronous variant with a context-taking delegate follows the same
		/// capture, await and finish steps.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, TResult>(Func<T1, ClientCallContext, ValueTask<TResult>> request, T1 param1, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#endregion

		#region HandleMessage

		#region Func

		/// <summary>
		/// Single-argument message call. Its delegate receives the argument and the context, and
		/// the Message&lt;TResult&gt; passes through untouched.
		/// </summary>
		public override Message<TResult> HandleMessage<T1, TResult>(Func<T1, ClientCallContext, Message<TResult>> request, T1 param1, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString());

			try
			{
				return base.HandleMessage(request, param1, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#region Func

		/// <summary>
		/// Asynchronous single-argument message call. An exception from either the base call or the
		/// awaited ValueTask is recorded before it reaches the caller.
		/// </summary>
		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, TResult>(Func<T1, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString());

			try
			{
				return await base.HandleMessageAsync(request, param1, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#endregion

		#region Handle

		/// <summary>
		/// Two-argument call with a result. For example, arguments 5 and null give the strings "5"
		/// and null in that order.
		/// </summary>
		public override TResult Handle<T1, T2, TResult>(Func<T1, T2, TResult> request, T1 param1, T2 param2, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString());

			try
			{
				return base.Handle(request, param1, param2, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// The two-argument variant whose delegate also receives the context. The context object
		/// itself is passed to LogData, not its text.
		/// </summary>
		public override TResult Handle<T1, T2, TResult>(Func<T1, T2, ClientCallContext, TResult> request, T1 param1, T2 param2, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString());

			try
			{
				return base.Handle(request, param1, param2, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#region HandleAsync

		#region Func

		/// <summary>
		/// Asynchronous two-argument call without the context.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, TResult>(Func<T1, T2, ValueTask<TResult>> request, T1 param1, T2 param2, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Asynchronous two-argument call whose delegate takes the context.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, TResult>(Func<T1, T2, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#endregion

		#region HandleMessage

		#region Func

		/// <summary>
		/// Two-argument message call. The message is returned exactly as the base produced it.
		/// </summary>
		public override Message<TResult> HandleMessage<T1, T2, TResult>(Func<T1, T2, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString());

			try
			{
				return base.HandleMessage(request, param1, param2, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#region Func

		/// <summary>
		/// Asynchronous two-argument message call. Finish follows the completion of the awaited
		/// message task.
		/// </summary>
		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, TResult>(Func<T1, T2, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString());

			try
			{
				return await base.HandleMessageAsync(request, param1, param2, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Three-argument call with a result. The three argument strings are taken in parameter
		/// order, and the base result is returned unchanged after Finish runs.
		/// </summary>
		public override TResult Handle<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			LogData log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString());

			try
			{
				return base.Handle(request, param1, param2, param3, context);
			}
			catch (Exception e)
			{
				log.Exception = e;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}
	}
}
