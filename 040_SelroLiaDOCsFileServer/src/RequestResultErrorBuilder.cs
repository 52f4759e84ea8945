/*
 * Builds request errors and logs each one as it is created. Every Build overload passes its
 * arguments to the matching RequestResultError constructor, logs the result at Error level, and
 * returns it unchanged. The log entry carries the error's message plus a stack trace of the
 * building thread, which leads back to the code that produced the error.
 */
using System;
using System.Diagnostics;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.FileServer
{
	internal static class RequestResultErrorBuilder
	{
		private static readonly Logger NLog = NLogHelper.Log;

		public static RequestResultError Build(RequestErrorCode code)
		{
			var requestResultError = new RequestResultError(code);
			LogRequestResultError(requestResultError);
			return requestResultError;
		}

		public static RequestResultError Build(RequestErrorCode code, string data)
		{
			var requestResultError = new RequestResultError(code, data);
			LogRequestResultError(requestResultError);
			return requestResultError;
		}

		public static RequestResultError Build(RequestErrorCode code, int data)
		{
			var requestResultError = new RequestResultError(code, data);
			LogRequestResultError(requestResultError);
			return requestResultError;
		}

		public static RequestResultError Build(RequestErrorCode code, params ErrorData[] data)
		{
			var requestResultError = new RequestResultError(code, data);
			LogRequestResultError(requestResultError);
			return requestResultError;
		}

		public static RequestResultError Build(string requestMethod, Exception e)
		{
			var requestResultError = new RequestResultError(requestMethod, e);
			LogRequestResultError(requestResultError);
			return requestResultError;
		}

		private static void LogRequestResultError(RequestResultError resultError)
		{
			var errorMessage = resultError.GetErrorMessage();
			// The trace is captured here, so its top frames are this method and Build; the caller
			// that reported the error follows them.
			var stackTrace = new StackTrace();
			errorMessage += Environment.NewLine + "Stack trace:" + Environment.NewLine + stackTrace;
			NLog.Error(errorMessage);
		}
	}
}
