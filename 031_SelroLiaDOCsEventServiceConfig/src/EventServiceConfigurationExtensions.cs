/*
 * Sets defaults and moves EventServiceConfiguration values to and from a configuration store. Load
 * and Save open the platform-dependent store (registry key or config file) at the configuration's
 * RootKey and ConfigFilePath. LoadFrom reads an EventService subkey under a caller-supplied
 * registry key. All loading goes through LoadCore, which resets to defaults first, so a missing
 * value keeps its default. Save writes through SaveCore, which also removes older Server, Login
 * and Password values.
 */
using System;
using Microsoft.Win32;
using System.IO;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Configuration;
using SelroLia.DOCs.Common.Enums;

namespace SelroLia.DOCs.EventServiceConfig
{
	public static class EventServiceConfigurationExtensions
	{
		public static void Clear(this EventServiceConfiguration configuration)
		{
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            configuration.StartMode = ServiceStartMode.Automatic;
			configuration.DelayMinutes = 60;
			configuration.ServerPort = 21321;
			// Half the processor count, held between 1 and 10: 1 CPU gives 0 and then 1, 8 CPUs
			// give 4, and 32 CPUs give 16 and then 10.
			configuration.TaskThreadCount = Math.Max(Math.Min(Environment.ProcessorCount / 2, 10), 1);
			configuration.UseTransactions = true;
			configuration.AuthorizationSettings = new ServiceAuthorizationSettings();
			// InstallServer, StartServer and SystemWorkingFolderPath are not set here, so they
			// keep their previous values.
			configuration.UninstallServer = false;
		}

		public static void Load(this EventServiceConfiguration configuration)
		{
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // The store is opened read-only and disposed once LoadCore returns.
            using (IConfiguration settingsKey = ConfigurationProvider.GetPlatformDependentConfiguration(EventServiceConfiguration.RootKey, EventServiceConfiguration.ConfigFilePath, writable: false))
				configuration.LoadCore(settingsKey);
		}

		public static void LoadFrom(this EventServiceConfiguration configuration, RegistryKey localMachineRegistryKey)
		{
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (localMachineRegistryKey == null)
                throw new ArgumentNullException(nameof(localMachineRegistryKey));

			// The registry path is built from the given key's full name plus "EventService".
			using (IConfiguration settingsKey = ConfigurationProvider.FromRegistry(Path.Combine(localMachineRegistryKey.Name, "EventService"), writable: false))
				configuration.LoadCore(settingsKey);
		}

		public static void Save(this EventServiceConfiguration configuration)
		{
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            using (IConfiguration settingsKey = ConfigurationProvider.GetPlatformDependentConfiguration(EventServiceConfiguration.RootKey, EventServiceConfiguration.ConfigFilePath, writable: true))
				configuration.SaveCore(settingsKey);
		}

		private static void LoadCore(this EventServiceConfiguration configuration, IConfiguration settingsKey)
		{
            // Resetting first means a null store leaves pure defaults, and each absent value falls
            // back to its default.
            Clear(configuration);
			if (settingsKey == null)
				return;

			// A stored "host:port" Server value takes precedence over ServerPort. "srv:8080"
			// splits into two parts and sets the port to 8080. Any other part count keeps the
			// default port, and a non-numeric port makes int.Parse throw.
			string server = settingsKey.GetValue<string>("Server", null);
			if (server == null)
			{
				configuration.ServerPort = settingsKey.GetValue<int>("ServerPort", configuration.ServerPort);
			}
			else
			{
				string[] ss = server.Split(':');
				if (ss.Length == 2)
					configuration.ServerPort = int.Parse(ss[1]);
			}

			configuration.StartMode = settingsKey.GetValue<ServiceStartMode>("StartMode", configuration.StartMode);
			configuration.DelayMinutes = settingsKey.GetValue<int>("DelayMinutes", configuration.DelayMinutes);
			configuration.TaskThreadCount = settingsKey.GetValue<int>("TaskThreadCount", configuration.TaskThreadCount);
			configuration.UseTransactions = settingsKey.GetValue<bool>("UseTransactions", configuration.UseTransactions);
			configuration.SystemWorkingFolderPath = settingsKey.GetValue<string>("SystemWorkingFolderPath", configuration.SystemWorkingFolderPath);

			// Authorization settings are read from a ServiceAuthorization child node of the same
			// store.
			IConfiguration authorizationSettingsKey = settingsKey.GetNode("ServiceAuthorization");
			configuration.AuthorizationSettings.Load(authorizationSettingsKey);
		}

		private static void SaveCore(this EventServiceConfiguration configuration, IConfiguration settingsKey)
		{
			// The computed service name is stored next to the settings, including any instance
			// suffix.
			settingsKey.SetValue<string>("ServiceName", EventServiceConfiguration.ServiceName);
			settingsKey.SetValue<ServiceStartMode>("StartMode", configuration.StartMode);
			settingsKey.SetValue<int>("ServerPort", configuration.ServerPort);
			settingsKey.SetValue<int>("DelayMinutes", configuration.DelayMinutes);
			settingsKey.SetValue<int>("TaskThreadCount", configuration.TaskThreadCount);
			settingsKey.SetValue<bool>("UseTransactions", configuration.UseTransactions);
			// A null path is written as an empty string.
			string systemWorkingFolderPath = string.IsNullOrEmpty(configuration.SystemWorkingFolderPath) ? String.Empty : configuration.SystemWorkingFolderPath;
			settingsKey.SetValue<string>("SystemWorkingFolderPath", systemWorkingFolderPath);

			// Removing Server means the next load reads ServerPort instead of an older host:port
			// value.
			settingsKey.DeleteValue("Server");
			settingsKey.DeleteValue("Login");
			settingsKey.DeleteValue("Password");

			// The child node is created if missing so the authorization settings always have a
			// place to save.
			IConfiguration authorizationSettingsKey = settingsKey.GetOrCreateNode("ServiceAuthorization");
			configuration.AuthorizationSettings.Save(authorizationSettingsKey);
		}
	}
}
