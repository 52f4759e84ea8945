/*
 * Wraps calls of three to eight arguments in a LogData record before passing them on to the
 * RetryCallHandler base, in synchronous, ValueTask and Message-returning forms. Every override
 * here follows one pattern. It captures the logger from Provider, the call context and the string
 * form of each argument, then hands the call unchanged to the base. Any thrown exception is
 * attached to the record and rethrown, and the record is finished in a finally block. The base
 * call's result is returned as is, so this layer watches the call without changing its outcome.
 * The catch runs before the finally, so Exception is already set by the time Finish is called on a
 * failure path.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Client
{
	public partial class LoggingCallHandler : RetryCallHandler
	{
		/// <summary>
		/// Synchronous three-argument form whose delegate also receives the context. The whole base
		/// call, including whatever the base does around the delegate, sits inside a single LogData
		/// record.
		/// </summary>
		public override TResult Handle<T1, T2, T3, TResult>(Func<T1, T2, T3, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			// Arguments are turned into strings here, before the request runs, so the record holds
			// their state at call time. A null reference argument gives a null string instead of
			// throwing, while value-type arguments always have ToString called. This sits outside
			// the try, so an exception from an argument's ToString escapes before the base is
			// called and before any record is finished.
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString());

			try
			{
				// The base receives the same delegate, arguments and context untouched. Only one
				// LogData exists per call to this override, however often the base invokes the
				// request.
				return base.Handle(request, param1, param2, param3, context);
			}
			catch (Exception exception)
			{
				// Any exception type is recorded, cancellation included, because the catch has no
				// filter.
				logData.Exception = exception;
				// A bare throw keeps the original exception object and stack trace, so callers see
				// the failure as the base produced it.
				throw;
			}
			finally
			{
				// Runs on success and failure alike; on failure it runs after the catch, so
				// Exception is already assigned when Finish is called.
				logData.Finish();
			}
		}

		/// <summary>
		/// Async three-argument form for a delegate that takes no context. The context is still
		/// logged and passed to the base, which decides how it is used.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, TResult>(Func<T1, T2, T3, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			// Built before the first await, so its construction and the argument strings belong to
			// the synchronous part of the call.
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString());

			try
			{
				// The await is inside the try, so the record spans the whole asynchronous
				// operation, and both a synchronous throw from the base and a faulted ValueTask
				// reach the catch. ConfigureAwait(false) lets the catch and finally continue
				// without the caller's captured synchronization context.
				return await base.HandleAsync(request, param1, param2, param3, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				// Finish runs once the awaited ValueTask has completed or faulted, not when the
				// method first yields to its caller.
				logData.Finish();
			}
		}

		/// <summary>
		/// Same async wrapper as the context-free overload above; the only difference is that the
		/// delegate receives the context itself.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, TResult>(Func<T1, T2, T3, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, param3, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Message-returning synchronous form. The Message produced by the base is returned
		/// unchanged, and only a thrown exception, not any content of the Message, is attached to
		/// the record.
		/// </summary>
		public override Message<TResult> HandleMessage<T1, T2, T3, TResult>(Func<T1, T2, T3, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString());

			try
			{
				return base.HandleMessage(request, param1, param2, param3, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Async counterpart of HandleMessage: the awaited Message from the base is passed through,
		/// and the record is finished after the ValueTask completes.
		/// </summary>
		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, TResult>(Func<T1, T2, T3, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString());

			try
			{
				return await base.HandleMessageAsync(request, param1, param2, param3, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Four-argument synchronous form for a delegate without the context, which still goes into
		/// LogData and to the base. Arguments reach LogData by position, so param1 through param4
		/// keep their order in the record.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString());

			try
			{
				return base.Handle(request, param1, param2, param3, param4, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Four-argument synchronous form whose delegate takes the context. It is told apart from
		/// the previous overload only by the delegate's signature, and its logging is identical.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString());

			try
			{
				return base.Handle(request, param1, param2, param3, param4, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Four-argument async form without the context in the delegate. The record stays open
		/// across the await and is closed in finally, whether the operation returned or threw.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Four-argument async form with the context in the delegate. The base's ValueTask is
		/// awaited here rather than returned, which keeps the try and finally around its
		/// completion.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Four-argument Message form. Like the three-argument version, it rethrows exceptions
		/// after recording them and never turns them into a Message.
		/// </summary>
		public override Message<TResult> HandleMessage<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString());

			try
			{
				return base.HandleMessage(request, param1, param2, param3, param4, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Four-argument async Message form; the awaited Message is returned unchanged, and the
		/// record is finished after completion.
		/// </summary>
		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString());

			try
			{
				return await base.HandleMessageAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Five-argument synchronous form with a delegate that does not take the context; the five
		/// argument strings are captured before the base runs.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString());

			try
			{
				return base.Handle(request, param1, param2, param3, param4, param5, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Five-argument synchronous form with the context in the delegate; the same context
		/// reference is given to LogData and forwarded to the base.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString());

			try
			{
				return base.Handle(request, param1, param2, param3, param4, param5, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Five-argument async form without the context in the delegate. An exception from the
		/// awaited base call is stored on the record, then rethrown with its stack trace intact.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Five-argument async form with the context in the delegate. Finish follows the awaited
		/// result or failure, since the finally block runs only once the await resumes.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Five-argument Message form. Finish runs after the base returns but before the caller
		/// receives the Message, which is handed back as is.
		/// </summary>
		public override Message<TResult> HandleMessage<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString());

			try
			{
				return base.HandleMessage(request, param1, param2, param3, param4, param5, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Five-argument async Message form; a null argument reference is logged as a null string
		/// and does not stop the call.
		/// </summary>
		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString());

			try
			{
				return await base.HandleMessageAsync(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Six-argument synchronous form without the context in the delegate. ToString is called on
		/// each non-null argument on every call, whatever the outcome of the request.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString());

			try
			{
				return base.Handle(request, param1, param2, param3, param4, param5, param6, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Six-argument synchronous form with the context in the delegate; the wrapping is
		/// identical and the overload is chosen by the delegate's signature.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString());

			try
			{
				return base.Handle(request, param1, param2, param3, param4, param5, param6, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Six-argument async form without the context in the delegate; because of
		/// ConfigureAwait(false), the catch and finally may run without the caller's
		/// synchronization context.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Six-argument async form with the context in the delegate. Any exception is recorded,
		/// including one thrown before the base returns its ValueTask, because the whole call sits
		/// inside the try.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Six-argument Message form; only thrown exceptions are recorded, and the returned Message
		/// passes through untouched.
		/// </summary>
		public override Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString());

			try
			{
				return base.HandleMessage(request, param1, param2, param3, param4, param5, param6, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Six-argument async Message form; the record is created before the base call and finished
		/// after the awaited Message or failure.
		/// </summary>
		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString());

			try
			{
				return await base.HandleMessageAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Seven-argument synchronous form without the context in the delegate; the seven argument
		/// strings and the context go to LogData in parameter order.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString(),
				param7?.ToString());

			try
			{
				return base.Handle(request, param1, param2, param3, param4, param5, param6, param7, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Seven-argument synchronous form with the context in the delegate; the bare throw in its
		/// catch leaves the exception object and stack trace as the base produced them.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString(),
				param7?.ToString());

			try
			{
				return base.Handle(request, param1, param2, param3, param4, param5, param6, param7, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Seven-argument async form without the context in the delegate. Awaiting inside the
		/// method, instead of returning the base's ValueTask directly, keeps the record open until
		/// completion.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString(),
				param7?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Seven-argument async form with the context in the delegate. The catch runs before the
		/// finally, so Finish sees Exception assigned on failure and left untouched on success.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString(),
				param7?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Seven-argument Message form; it wraps the call the same way as the shorter Message
		/// overloads, with seven argument strings captured up front.
		/// </summary>
		public override Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString(),
				param7?.ToString());

			try
			{
				return base.HandleMessage(request, param1, param2, param3, param4, param5, param6, param7, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Seven-argument async Message form; the returned Message is awaited inside the record and
		/// passed back unchanged.
		/// </summary>
		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString(),
				param7?.ToString());

			try
			{
				return await base.HandleMessageAsync(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Eight-argument synchronous form without the context in the delegate, the widest arity
		/// here; eight strings are captured before the call.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString(),
				param7?.ToString(),
				param8?.ToString());

			try
			{
				return base.Handle(request, param1, param2, param3, param4, param5, param6, param7, param8, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Eight-argument synchronous form with the context in the delegate. The base's result is
		/// returned directly, so a default or null result is passed on as is.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString(),
				param7?.ToString(),
				param8?.ToString());

			try
			{
				return base.Handle(request, param1, param2, param3, param4, param5, param6, param7, param8, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Eight-argument async form without the context in the delegate; cancellation and other
		/// faults of the awaited call are recorded and rethrown alike.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString(),
				param7?.ToString(),
				param8?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Eight-argument async form with the context in the delegate; the finally closes the
		/// record after the await completes, even when the await faults.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString(),
				param7?.ToString(),
				param8?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}

		/// <summary>
		/// Eight-argument Message form, wrapping the base call the same way as the other Message
		/// overloads, with eight argument strings recorded.
		/// </summary>
		public override Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			var logData = new LogData(
				Provider.Logger,
				context,
				param1?.ToString(),
				param2?.ToString(),
				param3?.ToString(),
				param4?.ToString(),
				param5?.ToString(),
				param6?.ToString(),
				param7?.ToString(),
				param8?.ToString());

			try
			{
				return base.HandleMessage(request, param1, param2, param3, param4, param5, param6, param7, param8, context);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}
	}
}
