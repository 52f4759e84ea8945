/*
 * Windows service installer that installation tools find through RunInstaller(true). It loads the
 * service configuration to choose the account the service runs under and supplies user name and
 * password only for the User account. It also sets the service name, a localized description that
 * includes the platform name, and the start mode.
 */
using System.Configuration.Install;
using System.ServiceProcess;

using SelroLia.DOCs.CachingFileServerConfig;
using SelroLia.DOCs.Common;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.CachingFileServer
{
	[System.ComponentModel.RunInstaller(true)]
	public class ServerInstaller : Installer
	{
		private readonly ServiceInstaller _serviceInstaller;
		private readonly ServiceProcessInstaller _processInstaller;

		public ServerInstaller()
		{
			ProductConfiguration.SetCurrentThreadCulture();

			_processInstaller = new ServiceProcessInstaller();
			_serviceInstaller = new ServiceInstaller();

			CachingFileServerConfiguration config = new CachingFileServerConfiguration();
			config.Load();

			// The configured account type, and below the start mode, are cast straight to the
			// ServiceProcess enums, so their numeric values must match.
			_processInstaller.Account = (ServiceAccount)config.AuthorizationSettings.AccountType;

			if (_processInstaller.Account == ServiceAccount.User)
			{
				_processInstaller.Username = config.AuthorizationSettings.UserName;
				_processInstaller.Password = config.AuthorizationSettings.Password;
			}

			_serviceInstaller.ServiceName = CachingFileServerConfiguration.ServiceName;
			_serviceInstaller.Description = string.Format(Strings.Texts.CachingFileServerDescription, ProductConfiguration.GetSetupPlatformName());
			_serviceInstaller.StartType = (ServiceStartMode)config.StartMode;

			Installers.Add(_serviceInstaller);
			Installers.Add(_processInstaller);
		}
	}
}
