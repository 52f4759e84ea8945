using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// The operating system and process the program runs in.
	/// </summary>
	public static class CurrentOperatingSystem
	{
		public static bool IsWindows() => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

		public static bool IsLinux() => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

		/// <summary>
		/// Identifier of the current process as the operating system knows it.
		/// </summary>
		public static int GetProcessId()
		{
			using (Process process = Process.GetCurrentProcess())
				return process.Id;
		}
	}
}
