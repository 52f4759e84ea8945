using System;
using System.IO;
using System.Runtime.InteropServices;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers.Linux;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Builds the arguments of the service tool that installs or removes a service. The result is a
	/// format template: "{0}" stands for the application name (install) or the service name
	/// (removal). On Windows the tool is sc; on Linux the removal deletes the systemd unit file,
	/// and no install command is built (null).
	/// </summary>
	internal static class ServiceCommandBuilder
	{
		/// <summary>
		/// Program file of a service whose configuration names none: beside the setup program,
		/// named after the application ("Server" - SelroLia.DOCs.Server.exe).
		/// </summary>
		private const string _programFileTemplate = "SelroLia.DOCs.{0}.exe";

		public static string GetServiceCommand(bool remove, string serviceName, string appName, ServiceConfiguration config)
		{
			bool windows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
			if (remove)
				return windows ? "delete \"{0}\"" : Escape(LinuxServicesHelper.UnitFolder) + "/{0}.service";

			if (!windows || config == null)
				return null;

			string binaryPath = string.IsNullOrEmpty(config.BinaryPath)
				? Escape(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + Path.DirectorySeparatorChar) + _programFileTemplate
				: Escape(config.BinaryPath);

			string command = $"create \"{Escape(serviceName)}\" binPath= \"{binaryPath}\" start= {GetStartMode(config.StartMode)}";
			if (!string.IsNullOrEmpty(config.Dependencies))
				command += $" depend= \"{Escape(config.Dependencies)}\"";

			switch (config.AccountType)
			{
				case ServiceAccount.LocalService:
					command += " obj= \"NT AUTHORITY\\LocalService\"";
					break;
				case ServiceAccount.NetworkService:
					command += " obj= \"NT AUTHORITY\\NetworkService\"";
					break;
				case ServiceAccount.User:
					command += $" obj= \"{Escape(config.UserName)}\" password= \"{Escape(config.Password)}\"";
					break;
				default:
					command += " obj= LocalSystem";
					break;
			}

			return command;
		}

		private static string GetStartMode(ServiceStartMode startMode)
		{
			switch (startMode)
			{
				case ServiceStartMode.Automatic:
					return "auto";
				case ServiceStartMode.Disabled:
					return "disabled";
				default:
					return "demand";
			}
		}

		/// <summary>
		/// Doubles the braces of a value so that formatting the template keeps it as is.
		/// </summary>
		private static string Escape(string value) => (value ?? string.Empty).Replace("{", "{{").Replace("}", "}}");
	}
}
