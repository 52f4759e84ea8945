/*
 * Immutable settings for one service registration (start mode, dependency list, logon account and
 * credentials, optional binary path and description), filled once by the constructor and read when
 * service commands are built.
 */
using SelroLia.DOCs.Common.Enums;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ServiceConfiguration
	{
		/// <summary>
		/// BinaryPath and Description are null when the caller omits them.
		/// </summary>
		public ServiceConfiguration(
			ServiceStartMode startMode, 
			string dependencies,
			ServiceAccount accountType,
			string userName,
			string password,
			string binaryPath = null,
			string description = null)
		{
			StartMode = startMode;
			BinaryPath = binaryPath;
			Dependencies = dependencies;
			AccountType = accountType;
			UserName = userName;
			Password = password;
			Description = description;
		}
		
		public ServiceStartMode StartMode { get; }
		public string BinaryPath { get; }
		public string Dependencies { get; }
		public ServiceAccount AccountType { get; }
		public string UserName { get; }
		public string Password { get; }
		public string Description { get; }
	}
}
