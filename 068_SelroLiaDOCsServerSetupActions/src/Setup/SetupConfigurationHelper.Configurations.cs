using System.Collections.Generic;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerSetup.Configuration;

namespace SelroLia.DOCs.ServerSetup.Actions.Setup
{
	using Configuration = SelroLia.DOCs.ServerSetup.Configuration.Configuration;

	public static partial class SetupConfigurationHelper
	{
		/// <summary>
		/// The product configurations of the setup description. Unless the database is replaced,
		/// those already installed in it (version 73 and later) are marked installed and included,
		/// and their dependencies not yet installed become required.
		/// </summary>
		public static List<Configuration> GetSetupConfigurations(string configurationFilePath, DatabaseInfo databaseInfo, bool replace)
		{
			ConfigurationFile configurationFile = ConfigurationFile.Load(configurationFilePath);

			if (!replace && databaseInfo.DatabaseVersion >= 73)
			{
				List<string> installedConfigurations = databaseInfo.GetInstalledConfigurations();

				// Databases before version 98 knew these modules under the names of the ones that
				// held them.
				if (databaseInfo.DatabaseVersion < 98)
				{
					if (installedConfigurations.Contains("Базовые справочники SelroLia DOCs"))
					{
						installedConfigurations.Add("Управление проектами");
					}

					if (installedConfigurations.Contains("Примеры справочников"))
					{
						installedConfigurations.Add("Примеры проектов");
					}
				}

				if (installedConfigurations.Count > 0)
				{
					foreach (Configuration item in configurationFile.Configurations)
					{
						item.Included = item.Installed = installedConfigurations.Contains(item.Caption);
					}

					foreach (Configuration item in configurationFile.Configurations)
					{
						if (item.Installed)
						{
							foreach (Configuration dependency in item.Dependencies)
							{
								if (!dependency.Installed)
								{
									dependency.Included = dependency.Required = true;
								}
							}
						}
					}
				}
			}

			return configurationFile.Configurations;
		}
	}
}
