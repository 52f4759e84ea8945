using SelroLia.DOCs.ServerSetup.Actions.Setup;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public static class SetupConfigurationFactoryWindows
	{
		public static void SaveToRegistry(SetupConfiguration config, string registryPath) => SetupConfigurationRegistry.SaveToRegistry(config, registryPath);

		/// <summary>
		/// Загружает конфигурацию из реестра.
		/// </summary>
		/// <returns>SetupConfiguration</returns>
		/// <param name="registryPath">Путь к ключу реестра</param>
		/// <param name="serverSetupConfigurationFilePath">Путь к файлу, который содержит информацию об установке (ServerSetup.conf).</param>
		public static SetupConfiguration LoadFromRegistry(string registryPath, string serverSetupConfigurationFilePath)
		{
			// As with file loading, a null result falls back to a template, here built from the
			// default settings file next to the assembly.
			var setupConfiguration = SetupConfigurationRegistry.LoadFromRegistry(registryPath, serverSetupConfigurationFilePath);

			if (setupConfiguration is null)
			{
				setupConfiguration = SetupConfigurationHelper.CreateTemplate(DatabaseSetup.DefaultSettingsFileName, serverSetupConfigurationFilePath);
			}

			return setupConfiguration;
		}
	}
}
