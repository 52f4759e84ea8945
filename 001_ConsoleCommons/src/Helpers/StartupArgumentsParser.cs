using System;
using System.Collections.Generic;
using System.Linq;

namespace ConsoleCommons.Helpers
{
	/// <summary>
	/// Command line of the console tools: "&lt;settings file&gt; switch [switch...]". A switch is one
	/// of the allowed names, any case, bare or with a "/" or "\" prefix (as Engine.ProcessSwitch
	/// matches them); the first other argument is the settings file, and any further one is an
	/// unknown switch, which is left out.
	/// </summary>
	public static class StartupArgumentsParser
	{
		/// <summary>
		/// Fills switches with the allowed switches as given and returns the settings file path
		/// (null when there is none).
		/// </summary>
		public static string Parse(string[] args, List<string> allowedSwitches, ref List<string> switches)
		{
			switches ??= new List<string>();
			string configurationFilePath = null;

			foreach (string argument in args ?? Array.Empty<string>())
			{
				if (string.IsNullOrWhiteSpace(argument))
					continue;

				if (IsAllowedSwitch(argument, allowedSwitches))
				{
					switches.Add(argument);
				}
				else if (configurationFilePath == null)
				{
					configurationFilePath = argument;
				}
			}

			return configurationFilePath;
		}

		private static bool IsAllowedSwitch(string argument, List<string> allowedSwitches)
		{
			return allowedSwitches != null && allowedSwitches.Any(allowed =>
				argument.Equals(allowed, StringComparison.InvariantCultureIgnoreCase) ||
				argument.Equals("/" + allowed, StringComparison.InvariantCultureIgnoreCase) ||
				argument.Equals("\\" + allowed, StringComparison.InvariantCultureIgnoreCase));
		}
	}
}
