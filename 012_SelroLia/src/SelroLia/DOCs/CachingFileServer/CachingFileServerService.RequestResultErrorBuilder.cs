/*
 * Builds a RequestResultError from a code alone, a code with data, or a method name with an
 * exception. Every error that is built is logged at Error level together with the stack trace
 * taken at the moment of building, so the log shows where in the server the error was produced.
 */
using System;
using System.Diagnostics;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.CachingFileServer
{
	internal static class RequestResultErrorBuilder
	{
		private static readonly Logger NLog = NLogHelper.Log;

		public static RequestResultError Build(RequestErrorCode code)
		{
			RequestResultError resultError = new RequestResultError(code);
			LogRequestResultError(resultError);
			return resultError;
		}

		public static RequestResultError Build(RequestErrorCode code, string data)
		{
			RequestResultError resultError = new RequestResultError(code, data);
			LogRequestResultError(resultError);
			return resultError;
		}

		public static RequestResultError Build(RequestErrorCode code, int data)
		{
			RequestResultError resultError = new RequestResultError(code, data);
			LogRequestResultError(resultError);
			return resultError;
		}

		public static RequestResultError Build(RequestErrorCode code, params ErrorData[] data)
		{
			RequestResultError resultError = new RequestResultError(code, data);
			LogRequestResultError(resultError);
			return resultError;
		}

		public static RequestResultError Build(string requestMethod, Exception e)
		{
			RequestResultError resultError = new RequestResultError(requestMethod, e);
			LogRequestResultError(resultError);
			return resultError;
		}

		private static void LogRequestResultError(RequestResultError resultError)
		{
			string nlogMessage = resultError.GetErrorMessage();
			// Captured here, so the trace's top frames are this method and the Build overload,
			// followed by the calling code.
			var trace = new StackTrace();
			nlogMessage += Environment.NewLine + @"Stack trace:" + Environment.NewLine + trace.ToString();
			NLog.Error(nlogMessage);
		}
	}
}
