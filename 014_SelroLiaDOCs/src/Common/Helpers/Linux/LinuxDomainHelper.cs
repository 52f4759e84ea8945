using System;
using System.Diagnostics;

namespace SelroLia.DOCs.Common.Helpers.Linux
{
	/// <summary>
	/// Domain accounts on a Linux host joined to a Windows domain through Samba winbind: a
	/// security identifier is resolved with "wbinfo --sid-to-name".
	/// </summary>
	public static class LinuxDomainHelper
	{
		/// <summary>
		/// The account name ("DOMAIN\user") of a security identifier; the identifier itself when
		/// it cannot be resolved (no winbind, unknown SID, any error).
		/// </summary>
		public static string GetUserName(string sid)
		{
			if (string.IsNullOrEmpty(sid))
				return sid;

			try
			{
				var startInfo = new ProcessStartInfo("wbinfo", "--sid-to-name \"" + sid.Replace("\"", string.Empty) + "\"")
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					CreateNoWindow = true,
				};

				using var process = Process.Start(startInfo);
				if (process == null)
					return sid;

				string output = process.StandardOutput.ReadToEnd();
				process.StandardError.ReadToEnd();
				process.WaitForExit();

				if (process.ExitCode != 0)
					return sid;

				// The answer is "DOMAIN\user <type number>"; the name is everything before the
				// last space.
				output = output.Trim();
				int typeSeparator = output.LastIndexOf(' ');
				string name = typeSeparator > 0 ? output.Substring(0, typeSeparator).Trim() : output;
				return name.Length > 0 ? name : sid;
			}
			catch (Exception)
			{
				return sid;
			}
		}
	}
}
