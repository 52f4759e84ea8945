/*
 * Wraps client RPC calls that take five to ten arguments in a logging record around the base
 * handler's call. Each overload turns every argument into a string or null and opens a LogData
 * with the provider's logger and the call context. It then awaits the base class's CallAsync with
 * the same request delegate and arguments. A failure is attached to the record and rethrown
 * unchanged, and in every outcome the record is finished once the base call ends; each call gets
 * its own LogData.
 */
namespace SelroLia.DOCs.RPC.Client
{
	using System;
	using System.Threading.Tasks;
	using SelroLia.DOCs.Extensions;
	using SelroLia.DOCs.RPC.Services;

	/// <summary>
	/// Тип c#-обработчика клиентских вызовов, который ведет лог работы RPC
	/// </summary>
	public partial class LoggingCallHandler : RetryCallHandler
	{
		/// <inheritdoc/>
		public override async ValueTask<Message<TResult>> CallAsync<T1, T2, T3, T4, T5, TResult>(
			Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<Message<TResult>>> request,
			T1 param1, T2 param2, T3 param3, T4 param4, T5 param5,
			ClientCallContext context)
		{
			// Arguments are converted to text before the call starts, so the log shows their
			// values at entry; a null argument is passed as null instead of calling ToString on
			// it. If any ToString throws, the exception leaves before the try block, so Finish is
			// never called and the request is not made.
			LogData data = new LogData(
				Provider.Logger,
				context,
				(param1 == null) ? null : param1.ToString(),
				(param2 == null) ? null : param2.ToString(),
				(param3 == null) ? null : param3.ToString(),
				(param4 == null) ? null : param4.ToString(),
				(param5 == null) ? null : param5.ToString());

			// The try wraps only the awaited base call, so a failure inside that call is the only
			// case recorded as an exception.
			try
			{
				// ConfigureAwait(false) lets the continuation, including the catch and finally
				// blocks, run without returning to the caller's synchronization context.
				return await base.CallAsync(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				// The exception is stored before the finally block runs, so it is already set on
				// the record when Finish is called.
				data.Exception = e;
				// A bare throw rethrows the same exception with its original stack trace, so
				// callers see the base handler's error rather than one raised here.
				throw;
			}
			finally
			{
				// Runs after a normal return and after the catch alike, so each record created
				// above is finished exactly once per call.
				data.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask<Message<TResult>> CallAsync<T1, T2, T3, T4, T5, T6, TResult>(
			Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask<Message<TResult>>> request,
			T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6,
			ClientCallContext context)
		{
			// Six-argument form; it follows the five-argument flow, with param6 converted to text
			// the same way.
			LogData data = new LogData(
				Provider.Logger,
				context,
				(param1 == null) ? null : param1.ToString(),
				(param2 == null) ? null : param2.ToString(),
				(param3 == null) ? null : param3.ToString(),
				(param4 == null) ? null : param4.ToString(),
				(param5 == null) ? null : param5.ToString(),
				(param6 == null) ? null : param6.ToString());

			try
			{
				return await base.CallAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				data.Exception = e;
				throw;
			}
			finally
			{
				data.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask<Message<TResult>> CallAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(
			Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask<Message<TResult>>> request,
			T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7,
			ClientCallContext context)
		{
			LogData data = new LogData(
				Provider.Logger,
				context,
				(param1 == null) ? null : param1.ToString(),
				(param2 == null) ? null : param2.ToString(),
				(param3 == null) ? null : param3.ToString(),
				(param4 == null) ? null : param4.ToString(),
				(param5 == null) ? null : param5.ToString(),
				(param6 == null) ? null : param6.ToString(),
				(param7 == null) ? null : param7.ToString());

			try
			{
				return await base.CallAsync(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				data.Exception = e;
				throw;
			}
			finally
			{
				data.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask<Message<TResult>> CallAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask<Message<TResult>>> request,
			T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8,
			ClientCallContext context)
		{
			// Eight-argument form; LogData receives the eight argument strings in parameter order,
			// after the logger and context.
			LogData data = new LogData(
				Provider.Logger,
				context,
				(param1 == null) ? null : param1.ToString(),
				(param2 == null) ? null : param2.ToString(),
				(param3 == null) ? null : param3.ToString(),
				(param4 == null) ? null : param4.ToString(),
				(param5 == null) ? null : param5.ToString(),
				(param6 == null) ? null : param6.ToString(),
				(param7 == null) ? null : param7.ToString(),
				(param8 == null) ? null : param8.ToString());

			try
			{
				return await base.CallAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				data.Exception = e;
				throw;
			}
			finally
			{
				data.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask<Message<TResult>> CallAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, ValueTask<Message<TResult>>> request,
			T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9,
			ClientCallContext context)
		{
			LogData data = new LogData(
				Provider.Logger,
				context,
				(param1 == null) ? null : param1.ToString(),
				(param2 == null) ? null : param2.ToString(),
				(param3 == null) ? null : param3.ToString(),
				(param4 == null) ? null : param4.ToString(),
				(param5 == null) ? null : param5.ToString(),
				(param6 == null) ? null : param6.ToString(),
				(param7 == null) ? null : param7.ToString(),
				(param8 == null) ? null : param8.ToString(),
				(param9 == null) ? null : param9.ToString());

			try
			{
				return await base.CallAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				data.Exception = e;
				throw;
			}
			finally
			{
				data.Finish();
			}
		}

		/// <inheritdoc/>
		public override async ValueTask<Message<TResult>> CallAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, ValueTask<Message<TResult>>> request,
			T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10,
			ClientCallContext context)
		{
			// Ten-argument form, the widest here; all ten strings are built before any request
			// work starts.
			LogData data = new LogData(
				Provider.Logger,
				context,
				(param1 == null) ? null : param1.ToString(),
				(param2 == null) ? null : param2.ToString(),
				(param3 == null) ? null : param3.ToString(),
				(param4 == null) ? null : param4.ToString(),
				(param5 == null) ? null : param5.ToString(),
				(param6 == null) ? null : param6.ToString(),
				(param7 == null) ? null : param7.ToString(),
				(param8 == null) ? null : param8.ToString(),
				(param9 == null) ? null : param9.ToString(),
				(param10 == null) ? null : param10.ToString());

			try
			{
				return await base.CallAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				data.Exception = e;
				throw;
			}
			finally
			{
				// As in the other overloads, Finish runs whether the base call returns or throws,
				// after any exception has been stored.
				data.Finish();
			}
		}
	}
}
