using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Text of an exception for logs and error replies: a header (time, machine and process,
	/// message type, message), then each exception of the chain (inner ones and those of an
	/// AggregateException) with its type, message and stack trace.
	/// </summary>
	public static class ExceptionHelper
	{
		private const int ShortStackTraceLines = 10;

		public static string FormatLogMessage(string messageType, string message, bool withoutTime = false)
		{
			var builder = new StringBuilder();
			AppendHeader(builder, messageType, message, withoutTime, false);
			return builder.ToString().TrimEnd();
		}

		/// <param name="exception">The exception; null gives an empty string.</param>
		/// <param name="messageType">A category written in the header, or null.</param>
		/// <param name="message">A text written in the header, or null.</param>
		/// <param name="withoutTime">Leaves the time out of the header.</param>
		/// <param name="withoutMachineInfo">Leaves the machine and process out of the header.</param>
		/// <param name="shortStackTrace">Keeps only the first lines of each stack trace.</param>
		public static string ExceptionToString(Exception exception, string messageType = null, string message = null,
			bool withoutTime = false, bool withoutMachineInfo = false, bool shortStackTrace = false)
		{
			if (exception == null)
				return String.Empty;

			var builder = new StringBuilder();
			AppendHeader(builder, messageType, message, withoutTime, withoutMachineInfo);
			AppendException(builder, exception, shortStackTrace, 0);
			return builder.ToString().TrimEnd();
		}

		/// <summary>
		/// The whole exception chain with its stack traces, under a header with the time and the
		/// process (ExceptionToString with no message).
		/// </summary>
		public static string ToStringCustom(this Exception exception)
		{
			return ExceptionToString(exception);
		}

		/// <summary>
		/// The messages of the exception and of its inner exceptions (all of an AggregateException),
		/// one a line, each inner one indented under the one that holds it.
		/// </summary>
		public static string GetMessagesAsTree(Exception exception)
		{
			var builder = new StringBuilder();
			AppendMessages(builder, exception, 0);
			return builder.ToString().TrimEnd();
		}

		private static void AppendMessages(StringBuilder builder, Exception exception, int level)
		{
			if (exception == null)
				return;

			builder.Append(' ', level * 2).AppendLine(exception.Message);
			if (exception is AggregateException aggregate)
			{
				foreach (var inner in aggregate.InnerExceptions)
					AppendMessages(builder, inner, level + 1);
			}
			else
			{
				AppendMessages(builder, exception.InnerException, level + 1);
			}
		}

		private static void AppendHeader(StringBuilder builder, string messageType, string message, bool withoutTime, bool withoutMachineInfo)
		{
			if (!withoutTime)
				builder.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)).Append(' ');

			if (!withoutMachineInfo)
			{
				using (var process = Process.GetCurrentProcess())
					builder.Append(Environment.MachineName).Append(' ').Append(process.ProcessName).Append('[').Append(process.Id).Append("] ");
			}

			if (!String.IsNullOrEmpty(messageType))
				builder.Append('[').Append(messageType).Append("] ");

			if (!String.IsNullOrEmpty(message))
				builder.Append(message);

			if (builder.Length > 0)
				builder.AppendLine();
		}

		private static void AppendException(StringBuilder builder, Exception exception, bool shortStackTrace, int level)
		{
			string indent = new string(' ', level * 2);
			builder.Append(indent).Append(exception.GetType().FullName).Append(": ").AppendLine(exception.Message);

			string stackTrace = exception.StackTrace;
			if (!String.IsNullOrEmpty(stackTrace))
			{
				string[] lines = stackTrace.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
				int count = shortStackTrace ? Math.Min(lines.Length, ShortStackTraceLines) : lines.Length;
				for (int i = 0; i < count; i++)
					builder.Append(indent).AppendLine(lines[i]);
				if (count < lines.Length)
					builder.Append(indent).AppendLine("   ...");
			}

			if (exception is AggregateException aggregate)
			{
				foreach (var inner in aggregate.InnerExceptions)
					AppendException(builder, inner, shortStackTrace, level + 1);
			}
			else if (exception.InnerException != null)
			{
				AppendException(builder, exception.InnerException, shortStackTrace, level + 1);
			}
		}
	}
}
