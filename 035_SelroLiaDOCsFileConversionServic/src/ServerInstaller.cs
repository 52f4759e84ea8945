/*
 * Registers the conversion service with Windows at install time. The RunInstaller attribute lets
 * installer tooling construct ServerInstaller, whose constructor reads the service configuration.
 * It fills a ServiceProcessInstaller with the run-as account and a ServiceInstaller with the name,
 * description and manual start mode, then adds both to Installers.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileConversionServiceConfig;

namespace SelroLia.DOCs.FileConversionService
{
    [System.ComponentModel.RunInstaller(true)]
    public class ServerInstaller : Installer
    {
        readonly ServiceInstaller _serviceInstaller;
        readonly ServiceProcessInstaller _processInstaller;

        public ServerInstaller()
        {
            Thread.CurrentThread.CurrentUICulture = ProductConfiguration.UICulture;

            _processInstaller = new ServiceProcessInstaller();
            _serviceInstaller = new ServiceInstaller();

            var config = new FileConversionServiceConfiguration();
            config.Load();

            // The configured account type is cast straight to ServiceAccount, so its numeric
            // values must match that enum. Credentials are copied only for the User account, and
            // the other accounts get none.
            _processInstaller.Account = (ServiceAccount)config.AuthorizationSettings.AccountType;
            if (_processInstaller.Account == ServiceAccount.User)
            {
                _processInstaller.Username = config.AuthorizationSettings.UserName;
                _processInstaller.Password = config.AuthorizationSettings.Password;
            }

            _serviceInstaller.ServiceName = FileConversionServiceConfiguration.ServiceName;
            _serviceInstaller.Description = string.Format(@"{0}", ProductConfiguration.GetSetupPlatformName());
            _serviceInstaller.StartType = ServiceStartMode.Manual;

            Installers.Add(_serviceInstaller);
            Installers.Add(_processInstaller);
        }
    }
}
