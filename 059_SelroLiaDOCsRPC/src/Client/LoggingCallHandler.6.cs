/*
 * Adds logging around each CallAsync overload of the base handler, covering up to four parameters,
 * with or without a result. Every overload follows the same sequence: build a LogData from the
 * provider's logger, the call context and the parameter strings; await the base call; attach any
 * exception; and finish the log in finally. One LogData covers the whole base call, whatever the
 * base does inside it.
 */
namespace SelroLia.DOCs.RPC.Client
{
	using System;
	using System.Threading.Tasks;
	using SelroLia.DOCs.Logging;
	using SelroLia.DOCs.RPC;

	/// <summary>
	/// Представляет обработчик вызовов RPC, который позволяет логировать выполнение вызовов.
	/// </summary>
	public partial class LoggingCallHandler : RetryCallHandler
	{
		/// <inheritdoc/>
		public override async ValueTask<TResult> CallAsync<T1, TResult>(Func<T1, ClientCallContext, ValueTask<TResult>> request, T1 param1, ClientCallContext context)
		{
			// The null-conditional ToString passes null for a null argument instead of throwing.
			// For example, param1 = 42 is logged as "42". The log is created before the call
			// starts, so Finish measures and describes the whole awaited operation.
			var log = new LogData(Provider.Logger, context, param1?.ToString());

			try
			{
				// ConfigureAwait(false) means the continuation does not return to the caller's
				// context. Only the outcome of the base call is observed here.
				return await base.CallAsync(request, param1, context).ConfigureAwait(false);
			}
			catch (Exception error)
			{
				// The exception is stored before the finally block runs. This way Finish sees the
				// failure; the property is set only on this path.
				log.Exception = error;
				// A bare throw rethrows the original exception with its stack trace, so callers
				// see the same error as without logging.
				throw;
			}
			finally
			{
				// Finish runs once per call on success, on failure and on cancellation. This is
				// always after the catch block has recorded any exception.
				log.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask<TResult> CallAsync<T1, T2, TResult>(Func<T1, T2, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, ClientCallContext context)
		{
			var log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString());

			try
			{
				return await base.CallAsync(request, param1, param2, context).ConfigureAwait(false);
			}
			catch (Exception error)
			{
				log.Exception = error;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask<TResult> CallAsync<T1, T2, T3, TResult>(Func<T1, T2, T3, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			var log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString());

			try
			{
				return await base.CallAsync(request, param1, param2, param3, context).ConfigureAwait(false);
			}
			catch (Exception error)
			{
				log.Exception = error;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask<TResult> CallAsync<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			var log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString());

			try
			{
				return await base.CallAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);
			}
			catch (Exception error)
			{
				log.Exception = error;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask CallAsync<T1>(Func<T1, ValueTask> request, T1 param1, ClientCallContext context)
		{
			// This overload has no result. The same log, catch and finish sequence applies.
			var log = new LogData(Provider.Logger, context, param1?.ToString());

			try
			{
				// Any error from the awaited base call reaches the catch below in the same way as
				// in the overloads that return a result.
				await base.CallAsync(request, param1, context).ConfigureAwait(false);
			}
			catch (Exception error)
			{
				log.Exception = error;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask<TResult> CallAsync<T1, T2, TResult>(Func<T1, T2, ValueTask<TResult>> request, T1 param1, T2 param2, ClientCallContext context)
		{
			var log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString());

			try
			{
				return await base.CallAsync(request, param1, param2, context).ConfigureAwait(false);
			}
			catch (Exception error)
			{
				log.Exception = error;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask<TResult> CallAsync<T1, T2, T3, TResult>(Func<T1, T2, T3, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			var log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString());

			try
			{
				return await base.CallAsync(request, param1, param2, param3, context).ConfigureAwait(false);
			}
			catch (Exception error)
			{
				log.Exception = error;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask<TResult> CallAsync<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			// With four arguments, each is converted to a string in order before the request runs.
			var log = new LogData(Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString());

			try
			{
				return await base.CallAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);
			}
			catch (Exception error)
			{
				log.Exception = error;
				throw;
			}
			finally
			{
				// A throw from Finish here would replace the result or the original exception.
				log.Finish();
			}
		}
	}
}
