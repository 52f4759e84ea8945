using System;
using System.Diagnostics;
using System.IO;

using global::NLog;

using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.Server.Common.Logging
{
	/// <summary>
	/// Records an exception that ends a server program, also where NLog is not configured (yet):
	/// in the program's log, on the error output and, on Windows, in the system event log.
	/// </summary>
	public static class NativeLogger
	{
		/// <summary>
		/// Records the exception that ends the program.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="appName">The program's name, written before the message.</param>
		public static void HandleException(Exception exception, string appName)
		{
			string message = $"{appName}: {exception}";

			try
			{
				NLogHelper.Log.Fatal(exception, appName);
				LogManager.Flush();
			}
			catch (Exception)
			{
				// The log itself may be what failed; the other outputs still get the message.
			}

			try
			{
				Console.Error.WriteLine(message);
			}
			catch (IOException)
			{
			}

			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return;

			try
			{
				EventLog.WriteEntry(NLogConstants.EventLogSources.SourceName, message, EventLogEntryType.Error);
			}
			catch (Exception)
			{
				// The event source may be missing and creating it needs administrator rights.
			}
		}
	}
}
