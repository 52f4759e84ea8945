/*
 * Service installer picked up by the installation tooling through RunInstaller. It reads the file
 * server configuration and uses it to set the service account, name, description and start mode.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileServerConfig;
using StringsTexts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.FileServer
{
	[RunInstaller(true)]
	public class ServerInstaller : Installer
    {
        public ServerInstaller()
        {
	        ProductConfiguration.SetCurrentThreadCulture();
	        var serviceProcessInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new ServiceInstaller();
	        var config = new FileServerConfiguration();
	        config.Load();
			// The configured account and start mode are cast straight to the enums, so their
			// stored numbers must match ServiceAccount and ServiceStartMode values.
			serviceProcessInstaller.Account = (ServiceAccount)config.AuthorizationSettings.AccountType;
            if (serviceProcessInstaller.Account == ServiceAccount.User)
            {
                // Credentials are applied only for a user account; the built-in accounts need
                // none.
                serviceProcessInstaller.Username = config.AuthorizationSettings.UserName;
                serviceProcessInstaller.Password = config.AuthorizationSettings.Password;
            }
            serviceInstaller.ServiceName = FileServerConfiguration.ServiceName;
            serviceInstaller.Description = string.Format(StringsTexts.FileServerDescription, ProductConfiguration.GetSetupPlatformName());
            serviceInstaller.StartType = (ServiceStartMode)config.StartMode;
            Installers.Add(serviceInstaller);
            Installers.Add(serviceProcessInstaller);
        }
    }
}
