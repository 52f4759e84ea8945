using System.Collections.Generic;
using System.Diagnostics;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Common.Log
{
	/// <summary>
	/// The loggers that receive the messages of an operation, such as the output of a backup or
	/// restore tool the operation runs.
	/// </summary>
	public class CommonLoggerCollection : List<ICommonLogger>
	{
		public CommonLoggerCollection(params ICommonLogger[] loggers)
			: base(loggers ?? new ICommonLogger[0])
		{
		}

		/// <summary>
		/// A collection without loggers: messages go nowhere.
		/// </summary>
		public static CommonLoggerCollection CreateEmpty() => new CommonLoggerCollection();

		public void WriteMessageToLoggers(string message)
		{
			foreach (var logger in ToArray())
			{
				logger?.WriteMessage(message);
			}
		}

		/// <summary>
		/// For Process.OutputDataReceived and ErrorDataReceived: every line the process writes goes
		/// to the loggers; the null that marks the end of the stream does not.
		/// </summary>
		public void ProcessOutputHandler(object sender, DataReceivedEventArgs e)
		{
			if (e.Data != null)
			{
				WriteMessageToLoggers(e.Data);
			}
		}
	}
}
