/*
 * Prints the usage text for the command-line switches and can end the app afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using Autofac;
using ConsoleCommons.Helpers;
using SelroLia.DOCs.DbObfuscator.Properties;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.DbObfuscator.Helpers
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DbObfuscator.Properties.Resources;

	internal class DdoOutputHelper : OutputHelper
	{
		public override void WriteArgumentsInfo(bool closeApp)
		{
			// Silent mode suppresses only the text; closeApp still ends the process with exit code
			// 0.
			if (!SilentMode)
			{
				var appName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);

				WriteLine();
				WriteLn(Resources.AppStringArgs + ":", ConsoleColor.White);
				Write("[" + appName + "] ", ConsoleColor.Gray);
				Write("[\"" + Resources.SettingsFilePath + "\"] ", ConsoleColor.White);
				WriteLn("[/NEW | /INFO | /GO | /SILENT | /?]", ConsoleColor.Cyan);
				WriteArgumentsInfoOption("NEW", Resources.CreateDefaultSettingsFile);
				WriteArgumentsInfoOption("INFO", Resources.ShowDatabaseInfo);
				WriteArgumentsInfoOption("GO", Resources.ProcessObfuscateWithCopy);
				WriteArgumentsInfoOption("SILENT", Resources.ConsoleSilent);
				WriteArgumentsInfoOption("?", Resources.AppStringArgsInfo);
				WriteLine();
			}

			if (closeApp)
			{
				DI.Container.Resolve<AppTerminateHelper>().Quit(0, true);
			}
		}

		/// <summary>
		/// Each option name gets a leading space and is padded to ten characters. For example,
		/// "NEW" gains seven spaces, so every description starts in the same column.
		/// </summary>
		private void WriteArgumentsInfoOption(string optionName, string description)
		{
			Write(" " + optionName.PadRight(10), ConsoleColor.Cyan);
			WriteLn(description, ConsoleColor.Gray);
		}
	}
}
