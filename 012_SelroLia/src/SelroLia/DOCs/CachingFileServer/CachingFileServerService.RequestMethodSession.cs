/*
 * Tracks one RPC call for logging. Construction takes a process-wide increasing request id and
 * writes the operation name and parameters at Debug level. Dispose writes the elapsed time at Info
 * level, so a session is meant to wrap the call in a using block.
 */
using System;
using System.Text;
using System.Threading;

using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.CachingFileServer
{
	internal class RequestMethodSession : IDisposable
	{
		private static long _requestIdGenerator;

		private readonly DateTime _startTime = DateTime.Now;

		public RequestMethodSession(ServerCallContext context)
		{
			// Interlocked keeps ids unique across concurrent requests; for example, the seventh
			// session of a GetFile call is named GetFile#7.
			CurrentRequestId = Interlocked.Increment(ref _requestIdGenerator);
			string name = context.OperationName + @"#" + CurrentRequestId;

			string logMessage = name;
			AppendParameters(ref logMessage, context.GetOperationParameters());
			CachingFileServerService.NLog.Debug(logMessage);

			Method = name;
		}

		public string Method { get; }

		public long CurrentRequestId { get; }

		private static void AppendParameters(ref string logMessage, object[] parameters)
		{
			if (parameters.Length == 0)
				return;

			string[] parameterStrings = new string[parameters.Length];

			for (int i = 0; i < parameters.Length; i++)
			{
				parameterStrings[i] = ObjectToStringConverter.Convert(parameters[i]);
			}

			logMessage += @"(" + string.Join(@", ", parameterStrings) + @")";
		}

		public void Dispose()
		{
			double seconds = (DateTime.Now - _startTime).TotalSeconds;
			var sb = new StringBuilder(string.Format(@"{0} - Complete ({1:N4} s){2}", Method, seconds, Environment.NewLine));
			// Calls longer than one second are logged entirely in upper case, such as GETFILE#7 -
			// COMPLETE (1.2500 S), which sets them apart from normal calls.
			if (seconds > 1)
			{
				sb = new StringBuilder(sb.ToString().ToUpper());
			}
			CachingFileServerService.NLog.Info(sb.ToString());
		}
	}
}
