using System.Diagnostics;

namespace SelroLia.DOCs.Common.Extensions
{
	/// <summary>
	/// Prepares (does not start) a process of an outside tool whose output the caller reads line
	/// by line.
	/// </summary>
	public static class ProcessStartExtensions
	{
		/// <param name="environmentVariable">One environment entry for the child process as
		/// "NAME|value" (e.g. a password the tool reads from its environment), or null.</param>
		public static Process CreateProcess(
			string fileName,
			string arguments,
			bool createNoWindow = true,
			ProcessWindowStyle windowStyle = ProcessWindowStyle.Hidden,
			bool redirectStandardOutput = true,
			bool redirectStandardError = true,
			bool useShellExecute = false,
			string environmentVariable = null)
		{
			var startInfo = new ProcessStartInfo(fileName, arguments)
			{
				CreateNoWindow = createNoWindow,
				WindowStyle = windowStyle,
				RedirectStandardOutput = redirectStandardOutput,
				RedirectStandardError = redirectStandardError,
				UseShellExecute = useShellExecute,
			};

			if (!string.IsNullOrEmpty(environmentVariable))
			{
				int separator = environmentVariable.IndexOf('|');
				if (separator > 0)
					startInfo.EnvironmentVariables[environmentVariable.Substring(0, separator)] = environmentVariable.Substring(separator + 1);
			}

			return new Process { StartInfo = startInfo, EnableRaisingEvents = true };
		}
	}
}
