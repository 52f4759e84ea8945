/*
 * Wraps each call sent through the base handler with a log record. Every overload turns its
 * parameters into strings and builds a LogData before awaiting the base MakeRequest. If the call
 * throws, the exception is attached to that record and thrown again. The record is finished in a
 * finally block, so it is closed whether the call succeeds or fails.
 */
using System;
using System.Threading.Tasks;

namespace SelroLia.DOCs.RPC.Client
{
	public partial class LoggingCallHandler : RetryCallHandler
	{
		/// <summary>
		/// Five-parameter overload for delegates that return Task. The other overloads differ only
		/// in the number of parameters and in the delegate shape.
		/// </summary>
		public override async Task MakeRequest<T1, T2, T3, T4, T5>( Func<T1, T2, T3, T4, T5, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context )
		{
			// A null parameter becomes a null entry rather than throwing. The array keeps its
			// position, so entry 0 is always param1. The record is built before the base call
			// starts.
			LogData logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString() });

			try
			{
				// ConfigureAwait(false) lets the continuation, including the catch and finally
				// below, run without returning to the caller's synchronization context.
				await base.MakeRequest(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				// The exception is stored before the finally block runs, so Finish can see that
				// the call failed.
				logData.Exception = exception;
				// A bare throw keeps the original stack trace and exception type for the caller.
				throw;
			}
			finally
			{
				// Runs on both success and failure, and exactly once for each call to this method.
				logData.Finish();
			}
		}

		/// <summary>
		/// Same flow as the Task overload, awaited as a ValueTask so the base handler's ValueTask
		/// path is used.
		/// </summary>
		public override async ValueTask MakeRequest<T1, T2, T3, T4, T5>( Func<T1, T2, T3, T4, T5, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context )
		{
			LogData logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString() });

			try
			{
				await base.MakeRequest(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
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
		/// The delegate also takes the ClientCallContext. Here the context is handed to the base
		/// call, while this method reads it only to build the log record.
		/// </summary>
		public override async ValueTask MakeRequest<T1, T2, T3, T4, T5>( Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context )
		{
			LogData logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString() });

			try
			{
				await base.MakeRequest(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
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
		/// Six-parameter Task overload. The string array grows to six entries, in parameter order.
		/// </summary>
		public override async Task MakeRequest<T1, T2, T3, T4, T5, T6>( Func<T1, T2, T3, T4, T5, T6, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context )
		{
			LogData logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString() });

			try
			{
				await base.MakeRequest(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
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

		public override async ValueTask MakeRequest<T1, T2, T3, T4, T5, T6>( Func<T1, T2, T3, T4, T5, T6, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context )
		{
			LogData logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString() });

			try
			{
				await base.MakeRequest(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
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
		/// Six-parameter overload whose delegate also receives the call context.
		/// </summary>
		public override async ValueTask MakeRequest<T1, T2, T3, T4, T5, T6>( Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context )
		{
			LogData logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString() });

			try
			{
				await base.MakeRequest(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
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
		/// Seven-parameter Task overload, with a seven-entry string array.
		/// </summary>
		public override async Task MakeRequest<T1, T2, T3, T4, T5, T6, T7>( Func<T1, T2, T3, T4, T5, T6, T7, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context )
		{
			LogData logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString() });

			try
			{
				await base.MakeRequest(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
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
