using System;
using Microsoft.Win32;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.FileConversionServiceConfig;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;

namespace SelroLia.DOCs.ServerSetup.Actions.Setup
{
	/// <summary>
	/// Setup settings kept in the registry (Windows): the database connection and the switches in
	/// the "ServerSetup" subkey of the product key, the servers' settings in their own subkeys.
	/// A key name without a hive prefix is under HKEY_LOCAL_MACHINE.
	/// </summary>
	public static class SetupConfigurationRegistry
	{
		private const string _settingsSubKey = "ServerSetup";

		/// <summary>
		/// The settings under the product key registryPath; null when the key is not there or
		/// cannot be read.
		/// </summary>
		public static SetupConfiguration LoadFromRegistry(string registryPath, string serverSetupConfigurationFilePath)
		{
			try
			{
				using (var productKey = OpenKey(registryPath, false))
				{
					if (productKey == null)
					{
						return null;
					}

					var configuration = SetupConfigurationHelper.CreateTemplate(DatabaseSetup.DefaultSettingsFileName, serverSetupConfigurationFilePath);
					configuration.Context.UseRegistrySettings = true;
					configuration.Context.RegistryKey = registryPath;
					configuration.ConfigurationFile = SetupConfigurationFile.LoadConfigurationFile(serverSetupConfigurationFilePath);

					using (var settingsKey = productKey.OpenSubKey(_settingsSubKey, false))
					{
						if (settingsKey != null)
						{
							configuration.Database.Load(settingsKey);
							configuration.Switches.Load(settingsKey);
						}
					}

					configuration.AppServerConfig.LoadFrom(productKey);
					configuration.FileServerConfig.LoadFrom(productKey);
					configuration.CachingFileServerConfig.LoadFrom(productKey);
					configuration.EventServerConfig.LoadFrom(productKey);
					configuration.FileConversionServiceConfig.LoadFrom(productKey);

					return configuration;
				}
			}
			catch (Exception exception)
			{
				ActionsLogger.NLog.Error(exception);
				return null;
			}
		}

		/// <summary>
		/// Writes the database connection and the switches under registryPath\ServerSetup, creating
		/// the key when it is missing.
		/// </summary>
		public static void SaveToRegistry(SetupConfiguration config, string registryPath)
		{
			if (string.IsNullOrEmpty(registryPath))
			{
				return;
			}

			using (var settingsKey = OpenKey(registryPath + @"\" + _settingsSubKey, true))
			{
				config.Database.Save(settingsKey);
				config.Switches.Save(settingsKey);
			}
		}

		private static RegistryKey OpenKey(string keyName, bool create)
		{
			if (string.IsNullOrEmpty(keyName))
			{
				return null;
			}

			var hive = Registry.LocalMachine;
			if (keyName.StartsWith(@"HKEY_LOCAL_MACHINE\", StringComparison.OrdinalIgnoreCase))
			{
				keyName = keyName.Substring(@"HKEY_LOCAL_MACHINE\".Length);
			}
			else if (keyName.StartsWith(@"HKEY_CURRENT_USER\", StringComparison.OrdinalIgnoreCase))
			{
				keyName = keyName.Substring(@"HKEY_CURRENT_USER\".Length);
				hive = Registry.CurrentUser;
			}

			return create
				? hive.CreateSubKey(keyName) ?? throw new InvalidOperationException($@"Error opening '{keyName}'")
				: hive.OpenSubKey(keyName, false);
		}
	}
}
