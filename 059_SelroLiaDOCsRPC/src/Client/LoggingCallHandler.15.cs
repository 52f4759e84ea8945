/*
 * Wraps a twelve-argument client request in logging: the arguments are captured as strings before
 * the call, the request runs, and any exception is attached to the log record and rethrown. The
 * record is finished in every case.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using Transport = SelroLia.DOCs.Common.Transport;

namespace SelroLia.DOCs.RPC.Client
{
	public partial class LoggingCallHandler : RetryCallHandler
	{
		private async ValueTask<Stream> HandleWithLogAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			// Null arguments become null entries instead of throwing, so the array keeps twelve
			// slots in parameter order.
			LogData logData = new LogData(Provider.Logger, context, new string[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString(), param12?.ToString() });
			try
			{
				return await ExecuteRequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				logData.Exception = exception;
				// A bare throw keeps the original stack trace after the failure is recorded.
				throw;
			}
			finally
			{
				logData.Finish();
			}
		}
	}
}
