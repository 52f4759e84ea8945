/*
 * Wraps calls to the retrying base handler with logging, for calls with no result and calls with
 * one. Each call builds a LogData from the provider's logger, the context and the parameter's
 * text, records any exception, and finishes the log on success and on failure.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace SelroLia.DOCs.RPC.Client
{
	using Services;

	public partial class LoggingCallHandler : RetryCallHandler
	{
		private async Task LogAsync<T1>(Func<T1, Task> request, T1 param1, ClientCallContext context)
		{
			// A null parameter gives null text instead of throwing.
			LogData logData = new LogData(Provider.Logger, context, param1?.ToString());

			try
			{
				await base.HandleAsync(request, param1, context).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				logData.Exception = ex;
				// A bare throw keeps the original stack trace for the caller.
				throw;
			}
			finally
			{
				// This runs after the catch, so Finish already sees any recorded exception.
				logData.Finish();
			}
		}
		private async ValueTask<TResult> LogAsync<T1, TResult>(Func<T1, ValueTask<TResult>> request, T1 param1, ClientCallContext context)
		{
			LogData logData = new LogData(Provider.Logger, context, param1?.ToString());

			try
			{
				return await base.HandleAsync(request, param1, context).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				logData.Exception = ex;
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}
	}
}
