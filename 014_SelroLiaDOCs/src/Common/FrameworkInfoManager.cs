using System;
using System.Runtime.InteropServices;

using Microsoft.Win32;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// The .NET Framework the program runs on.
	/// </summary>
	public static class FrameworkInfoManager
	{
		/// <summary>
		/// Release number of .NET Framework 4.8, the version the product is built for.
		/// </summary>
		private const int RequiredRelease = 528040;

		private static readonly Lazy<int?> _release = new Lazy<int?>(ReadRelease);

		/// <summary>
		/// Latest .NET Framework version installed on the machine (the runtime's own version where
		/// the machine keeps no .NET Framework setup record, as under Mono).
		/// </summary>
		public static string LastInstalledVersion
		{
			get
			{
				int? release = _release.Value;
				if (release == null)
					return RuntimeInformation.FrameworkDescription;
				if (release >= 533320)
					return "4.8.1";
				if (release >= 528040)
					return "4.8";
				if (release >= 461808)
					return "4.7.2";
				if (release >= 461308)
					return "4.7.1";
				if (release >= 460798)
					return "4.7";
				if (release >= 394802)
					return "4.6.2";
				return "4.6.1 or earlier";
			}
		}

		/// <summary>
		/// Text for window titles: the runtime and the process's bitness.
		/// </summary>
		public static string GetInfo() => $".NET {LastInstalledVersion} {(Environment.Is64BitProcess ? "x64" : "x86")}";

		/// <summary>
		/// True when the installed framework is the one the product needs (4.8 or later).
		/// </summary>
		public static bool CheckFrameworkVersion()
		{
			int? release = _release.Value;
			// Without a setup record the runtime itself (Mono) provides the 4.8 profile.
			return release == null || release >= RequiredRelease;
		}

		private static int? ReadRelease()
		{
			if (!CurrentOperatingSystem.IsWindows())
				return null;
			using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
				return key?.GetValue("Release") as int?;
		}
	}
}
