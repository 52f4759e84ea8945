/*
 * Loads, saves and completes setup configurations, delegating file and template work to
 * SetupConfigurationFile and SetupConfigurationHelper. LoadFromFile falls back to a template when
 * loading yields nothing outside the console setup. DefineConfigurations rebuilds the
 * configuration list from the database state and merges in the user's choices. FillContext copies
 * database facts into the setup context.
 */
using System.Collections.Generic;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerSetup.Actions.Setup;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	using Configuration = SelroLia.DOCs.ServerSetup.Configuration.Configuration;

	public static class SetupConfigurationFactory
	{
		public static void Save(this SetupConfiguration config, string fileName, bool asBinary = false) => SetupConfigurationFile.Save(config, fileName, asBinary);

		/// <summary>
		/// Загружает конфигурацию из файла fileName.xml
		/// </summary>
		/// <returns>SetupConfiguration</returns>
		/// <param name="fileName">Путь к конфигурационному файлу</param>
		/// <param name="serverSetupConfigurationFilePath">Путь к файлу, который содержит информацию об установке (ServerSetup.conf).</param>
		public static SetupConfiguration LoadFromFile(string fileName, string serverSetupConfigurationFilePath = "", bool callFromConsoleSetup = false)
		{
			var config = SetupConfigurationFile.LoadFromFile(fileName, serverSetupConfigurationFilePath, callFromConsoleSetup);

			// A missing or unreadable file yields a fresh template, except for the setup console,
			// which receives null and stops.
			if (config is null && !callFromConsoleSetup)
			{
				config = CreateTemplate(fileName, serverSetupConfigurationFilePath);
			}

			return config;
		}

		public static List<Configuration> GetSetupConfigurations(string configurationFilePath, DatabaseInfo databaseInfo, bool replace) => SetupConfigurationHelper.GetSetupConfigurations(configurationFilePath, databaseInfo, replace);

		public static SetupConfiguration CreateTemplate(string fileName, string setupConfigurationFilePath) => SetupConfigurationHelper.CreateTemplate(fileName, setupConfigurationFilePath);

		internal static void FillContext(this SetupConfiguration configuration, DatabaseInfo databaseInfo)
		{
			if (configuration?.Context != null)
			{
				// Dropping the database means setup starts from version 0; otherwise the
				// database's version is used, or 0 when no database info is given.
				configuration.Context.DatabaseVersion = configuration.Switches.DropDatabase ? 0 : databaseInfo?.DatabaseVersion ?? 0;
				configuration.Context.SelectedDatabaseExists = databaseInfo?.Exists ?? false;
			}
		}

		public static void DefineConfigurations(SetupConfiguration settings, DatabaseInfo databaseInfo)
		{
			// The configuration list is rebuilt in replace mode when the database is absent, is
			// about to be dropped, or the setup is custom.
			bool replace = !databaseInfo.Exists || settings.Switches.DropDatabase || settings.Switches.IsCustomSetup;

			var userConfigurations = settings.Configurations;
			// The user's list is kept aside because the fresh list replaces it; only inclusion is
			// carried over, matched by KeyName.
			settings.Configurations = GetSetupConfigurations(settings.Context.ConfigurationFilePath, databaseInfo, replace);

			var dependentConfigurationKeys = new HashSet<string>();
			var dependentConfigurations = new Configuration[settings.Configurations.Count];

			settings.Configurations.ForEach(targetConfig =>
			{
				var userConfiguration = userConfigurations.Find(x => x.KeyName == targetConfig.KeyName);

				if (userConfiguration is not null)
				{
					// A configuration stays included if it is already installed, or if the user
					// included it or had it installed; entries with no user counterpart keep the
					// flags they got from GetSetupConfigurations.
					targetConfig.Included = targetConfig.Installed || userConfiguration.Included || userConfiguration.Installed;

					if (targetConfig.Included)
					{
						targetConfig.Dependencies.ForEach(x =>
						{
							// The slot index is the set's size before Add. A repeated key
							// therefore writes into the same free slot without advancing it, and
							// the next new key overwrites it, so each key appears once in the
							// array.
							dependentConfigurations[dependentConfigurationKeys.Count] = x;
							dependentConfigurationKeys.Add(x.KeyName);
						});
					}
				}
			});

			// The loop bound grows as dependencies are appended, giving a breadth-first walk over
			// transitive dependencies. If A depends on B and B depends on C, pass 0 marks B and
			// appends C, and pass 1 marks C. Every configuration reached this way becomes both
			// Included and Required.
			for (var i = 0; i < dependentConfigurationKeys.Count; ++i)
			{
				var configuration = dependentConfigurations[i];
				configuration.Included = configuration.Required = true;

				for (var d = 0; d < configuration.Dependencies.Count; ++d)
				{
					var subConfiguration = configuration.Dependencies[d];

					if (!dependentConfigurationKeys.Contains(subConfiguration.KeyName))
					{
						dependentConfigurations[dependentConfigurationKeys.Count] = subConfiguration;
						dependentConfigurationKeys.Add(subConfiguration.KeyName);
					}
				}
			}
		}
	}
}
