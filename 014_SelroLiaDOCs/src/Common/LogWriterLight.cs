using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// A light file log for places that cannot use the main loggers: each call appends one entry
	/// (time, message type, sender, text) to the process's log file in the temporary folder.
	/// Writing never throws.
	/// </summary>
	public sealed class LogWriterLight
	{
		private readonly object _sync = new object();
		private string _owner;

		public static LogWriterLight Instance { get; } = new LogWriterLight();

		public string LogFilePath { get; }

		private LogWriterLight()
		{
			string name;
			try
			{
				name = Process.GetCurrentProcess().ProcessName;
			}
			catch
			{
				name = "SelroLia";
			}

			LogFilePath = Path.Combine(Path.GetTempPath(), "SelroLia", "Logs", name + ".log");
		}

		/// <summary>
		/// The process this one works for (a helper process's parent), named in each entry from now on.
		/// </summary>
		public void Register(Process owner)
		{
			_owner = owner == null ? null : owner.ProcessName + " (" + owner.Id + ")";
		}

		/// <summary>
		/// Makes sure the log file's folder exists and returns the file's path, so that a message
		/// can point at the details written there.
		/// </summary>
		public string InitLogFile()
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
			}
			catch (Exception)
			{
				// as for writing: the path is still returned
			}

			return LogFilePath;
		}

		public void WriteToLogFile(string text, string messageType = null)
		{
			Write(null, messageType, text);
		}

		public void WriteToLogFile(Exception exception, string messageType = null, string message = null)
		{
			string text = message == null ? exception?.ToString() : message + Environment.NewLine + exception;
			Write(null, messageType, text);
		}

		public void WriteToLogFile(object sender, string messageType, string message)
		{
			Write(sender, messageType, message);
		}

		private void Write(object sender, string messageType, string text)
		{
			var entry = new StringBuilder();
			entry.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			if (!string.IsNullOrEmpty(messageType))
				entry.Append(" [").Append(messageType).Append(']');
			if (_owner != null)
				entry.Append(" {").Append(_owner).Append('}');
			if (sender != null)
				entry.Append(' ').Append(sender.GetType().FullName);
			entry.Append(' ').AppendLine(text);

			try
			{
				lock (_sync)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
					File.AppendAllText(LogFilePath, entry.ToString(), Encoding.UTF8);
				}
			}
			catch (Exception)
			{
				// the log is best effort: a locked or read-only file loses the entry
			}
		}
	}
}
