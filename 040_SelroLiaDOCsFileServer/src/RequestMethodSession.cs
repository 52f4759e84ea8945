/*
 * Logs one API call. Construction assigns a process-wide request number and logs the operation
 * name with its parameters. Dispose logs completion with the time elapsed since construction.
 */
using System;
using System.Threading;

using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.FileServer
{
	internal class RequestMethodSession : IDisposable
	{
		/// <summary>
		/// Идентификатор текущего запроса к методу
		/// </summary>
		public long CurrentRequestId { get; }

		/// <summary>
		/// Имя метода с идентификатором запроса
		/// </summary>
		public string Method { get; }

		/// <summary>
		/// Генератор номеров запросов к API
		/// </summary>
		private static long _requestIdGenerator;

		private readonly DateTime _startTime = DateTime.Now;

		public RequestMethodSession(ServerCallContext context)
		{
			// Interlocked keeps numbers unique across concurrent calls; the first request gets 1.
			CurrentRequestId = Interlocked.Increment(ref _requestIdGenerator);
			var method = context.OperationName + "#" + CurrentRequestId;
			var message = method;
			AppendParameters(ref message, context.GetOperationParameters());
            FileServerService.NLog.Debug(message);
            Method = method;
		}

		private static void AppendParameters(ref string logMessage, object[] parameters)
		{
			// With no parameters the message stays just the name and number, such as GetFile#7.
			if (parameters.Length == 0)
			{
				return;
			}

			var results = new string[parameters.Length];
			for (var i = 0; i < parameters.Length; i++)
			{
				results[i] = ObjectToStringConverter.Convert(parameters[i], null);
			}

			logMessage += "(" + string.Join(", ", results) + ")";
		}

		public void Dispose()
		{
			var elapsed = (DateTime.Now - _startTime).TotalSeconds;
			var message = $"{Method} - Complete ({elapsed:N4} s){Environment.NewLine}";
		    if (elapsed > 1.0)
		    {
				// Calls slower than one second are uppercased to stand out, so a 1.25 s call logs
				// as GETFILE#7 - COMPLETE followed by the time.
				message = message.ToUpper();
			}

            FileServerService.NLog.Debug(message);
        }
	}
}
