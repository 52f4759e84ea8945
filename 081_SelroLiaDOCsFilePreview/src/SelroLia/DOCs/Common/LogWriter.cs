using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// A log written to one file for a while (a diagnostic trace): <see cref="InitializeFileMode"/>
	/// names the file, each <see cref="Write"/> appends a dated entry to it. Writing never throws.
	/// </summary>
	public sealed class LogWriter : IDisposable
	{
		private string _filePath;

		/// <summary>
		/// Writes from now on to the file; with <paramref name="writeApplicationInfo"/> an entry
		/// naming the process and its command line comes first.
		/// </summary>
		public void InitializeFileMode(string filePath, bool writeApplicationInfo)
		{
			_filePath = filePath;
			if (writeApplicationInfo)
			{
				string process;
				try
				{
					process = Process.GetCurrentProcess().ProcessName;
				}
				catch
				{
					process = AppDomain.CurrentDomain.FriendlyName;
				}

				Write(process + " (" + CurrentOperatingSystem.GetProcessId() + "): " + Environment.CommandLine);
			}
		}

		public void Write(string text)
		{
			if (string.IsNullOrEmpty(_filePath))
				return;

			try
			{
				File.AppendAllText(_filePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine, Encoding.UTF8);
			}
			catch (Exception)
			{
				// best effort, as LogWriterLight
			}
		}

		public void Dispose()
		{
			_filePath = null;
		}
	}
}
