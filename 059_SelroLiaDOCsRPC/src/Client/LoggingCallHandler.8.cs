/*
 * Wraps each base call to the retry handler in a log record without changing what the call does or
 * returns. Each overload first builds a LogData from the provider's logger, the call context and
 * the arguments as text. It then awaits the base handler. Any exception is stored on the record
 * and rethrown unchanged. Finish is called last, so it sees the stored exception when the call
 * failed.
 */
namespace SelroLia.DOCs.RPC.Client
{
	using System;
	using System.Linq.Expressions;
	using System.Threading.Tasks;
	
	
	public partial class LoggingCallHandler : RetryCallHandler
	{
		#region ServiceCallHandler

		/// <summary>
		/// The overloads differ only in argument count, Task or ValueTask, and whether the delegate
		/// takes the context; all follow the same steps.
		/// </summary>
		public override async ValueTask ServiceCallHandler<T1, T2>(Func<T1, T2, ClientCallContext, ValueTask> request, T1 param1, T2 param2, ClientCallContext context)
		{
			// Arguments are turned to text before the call, so the record holds their values at
			// entry; a null argument becomes a null entry, e.g. (5, null) gives {"5", null}.
			LogData logData = new LogData(Provider.Logger, context, new string[] { param1?.ToString(), param2?.ToString() });

			try
			{
				// ConfigureAwait(false) means the rest of the method, including Finish, need not
				// run on the caller's synchronization context.
				await base.ServiceCallHandler(request, param1, param2, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				// The exception is set before the finally block runs, so Finish can tell failure
				// from success.
				logData.Exception = exception;
				// A bare throw keeps the original stack trace, so callers see the same exception
				// they would without logging.
				throw;
			}
			finally
			{
				// This runs once per invocation, whether the base call succeeded or threw.
				logData.Finish();
			}
		}

		/// <summary>
		/// The delegate here takes no context, but the context is still passed to LogData and to
		/// the base handler.
		/// </summary>
		public override async Task ServiceCallHandler<T1, T2, T3>(Func<T1, T2, T3, Task> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			LogData logData = new LogData(Provider.Logger, context, new string[] { param1?.ToString(), param2?.ToString(), param3?.ToString() });

			try
			{
				await base.ServiceCallHandler(request, param1, param2, param3, context).ConfigureAwait(false);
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

		public override async ValueTask ServiceCallHandler<T1, T2, T3>(Func<T1, T2, T3, ValueTask> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			LogData logData = new LogData(Provider.Logger, context, new string[] { param1?.ToString(), param2?.ToString(), param3?.ToString() });

			try
			{
				await base.ServiceCallHandler(request, param1, param2, param3, context).ConfigureAwait(false);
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

		public override async ValueTask ServiceCallHandler<T1, T2, T3>(Func<T1, T2, T3, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			LogData logData = new LogData(Provider.Logger, context, new string[] { param1?.ToString(), param2?.ToString(), param3?.ToString() });

			try
			{
				await base.ServiceCallHandler(request, param1, param2, param3, context).ConfigureAwait(false);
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

		public override async Task ServiceCallHandler<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			LogData logData = new LogData(Provider.Logger, context, new string[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString() });

			try
			{
				await base.ServiceCallHandler(request, param1, param2, param3, param4, context).ConfigureAwait(false);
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

		public override async ValueTask ServiceCallHandler<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			LogData logData = new LogData(Provider.Logger, context, new string[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString() });

			try
			{
				await base.ServiceCallHandler(request, param1, param2, param3, param4, context).ConfigureAwait(false);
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
		/// This is the widest overload: four arguments plus the context, returning ValueTask.
		/// </summary>
		public override async ValueTask ServiceCallHandler<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			LogData logData = new LogData(Provider.Logger, context, new string[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString() });

			try
			{
				await base.ServiceCallHandler(request, param1, param2, param3, param4, context).ConfigureAwait(false);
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
		#endregion
	}
}
