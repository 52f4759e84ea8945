using System;
using System.Text;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Unhandled exceptions of the console tools: the tool's handler is subscribed to the process,
	/// and the exception's text is made short enough to show on the console (the log gets the
	/// whole exception).
	/// </summary>
	public static class ConsoleExceptionsHelper
	{
		public static void SetUnhandledExceptionHandler(UnhandledExceptionEventHandler handler)
		{
			if (handler == null)
				throw new ArgumentNullException(nameof(handler));

			AppDomain.CurrentDomain.UnhandledException += handler;
		}

		/// <summary>
		/// The messages of the exception and of its inner exceptions, one a line; the object's text
		/// when it is no exception; an empty string when there is nothing.
		/// </summary>
		public static string GetExceptionMessage(UnhandledExceptionEventArgs args)
		{
			object exceptionObject = args?.ExceptionObject;
			if (!(exceptionObject is Exception exception))
				return exceptionObject?.ToString() ?? string.Empty;

			var builder = new StringBuilder();
			for (; exception != null; exception = exception.InnerException)
			{
				if (builder.Length > 0)
					builder.AppendLine();
				builder.Append(exception.Message);
			}

			return builder.ToString();
		}
	}
}
