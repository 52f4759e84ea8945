/*
 * Installer that installation tools pick up through RunInstaller. It registers the event service
 * from its saved configuration: run-as account, credentials for a user account, name, description
 * and start mode. It also adds a dependency on the application server service when that service
 * exists on this machine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.EventServiceConfig;
using ServerResources = SelroLia.DOCs.ServerResources.Strings;
namespace SelroLia.DOCs.EventService
   {
   [RunInstaller(true)]
   public class ServerInstaller : Installer
      {
      public ServerInstaller()
         {
         Thread.CurrentThread.CurrentUICulture = ProductConfiguration.UICulture;
         _processInstaller = new ServiceProcessInstaller();
         _serviceInstaller = new ServiceInstaller();

         EventServiceConfiguration config = new EventServiceConfiguration();
         config.Load();

         // The stored account type and start mode are cast directly to the ServiceAccount and
         // ServiceStartMode enums; only the User account needs a name and password.
         _processInstaller.Account = (ServiceAccount)config.AuthorizationSettings.AccountType;
         if(_processInstaller.Account == ServiceAccount.User)
            {
            _processInstaller.Username = config.AuthorizationSettings.UserName;
            _processInstaller.Password = config.AuthorizationSettings.Password;
            }

         _serviceInstaller.ServiceName = EventServiceConfiguration.ServiceName;
         _serviceInstaller.Description = String.Format(ServerResources.Strings.Texts.EventServiceDescription, ProductConfiguration.GetSetupPlatformName());
         _serviceInstaller.StartType = (ServiceStartMode)config.StartMode;

         List<string> dependedServices = new List<string>(_serviceInstaller.ServicesDependedOn);
         var services = ServiceController.GetServices();

         // For a named instance the expected server service name gains a suffix, e.g. instance
         // "Inst" gives "<name> (Inst)". The dependency is added only when a service with exactly
         // that name is installed; otherwise no dependency is set.
         string applicationServiceName = ProductConfiguration.GetApplicationServerServiceName();
         if (!String.IsNullOrEmpty(EventServiceConfiguration.InstanceName))
            applicationServiceName += " (" + EventServiceConfiguration.InstanceName + ")";

         foreach (var service in services)
            {
            if (service.ServiceName == applicationServiceName)
               {
               dependedServices.Add(service.ServiceName);
               break;
               }
            }
         if (dependedServices.Count != 0)
            _serviceInstaller.ServicesDependedOn = dependedServices.ToArray();

         Installers.Add(_serviceInstaller);
         Installers.Add(_processInstaller);
         }

      private readonly ServiceInstaller _serviceInstaller;
      private readonly ServiceProcessInstaller _processInstaller;
      }
   }
