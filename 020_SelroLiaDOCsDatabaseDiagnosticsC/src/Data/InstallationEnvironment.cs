/*
 * Lists setup configurations and reference groups from the database setup configuration file. When
 * a DatabaseInfo is given, each reference takes its Installed and Included flags from the
 * installed configuration with the same caption.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.ServerSetup.Configuration;


namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Data
{
    public static class InstallationEnvironment
    {
        public static readonly string ConfigurationFilePath = DatabaseSetup.ConfigurationFilePath;
        /// <summary>
        /// This depends on ConfigurationFilePath, so that field must stay declared above it. Static
        /// initializers run in textual order.
        /// </summary>
        private static readonly ConfigurationFile _setupFile = ConfigurationFile.Load(ConfigurationFilePath);

        public static List<Configuration> GetInstallableConfigurations()
        {
            // With no database, the factory receives true as its third argument.
            return GetConfigurations(null);
        }

        public static List<Configuration> GetConfigurations(DatabaseInfo databaseInfo, bool onlyInstalled = false)
        {
            var configurations = SetupConfigurationFactory.GetSetupConfigurations(ConfigurationFilePath, databaseInfo, databaseInfo == null);
            // Filters by Installed only when a database is given and onlyInstalled is set. In
            // every other case the whole list is returned.
            return configurations.Where(x => databaseInfo == null || !onlyInstalled || x.Installed).ToList();
        }

        public static List<ReferenceConfig> GetInstallableReferencesConfigs()
        {
            // Returns the list cached at type load, not a copy.
            return _setupFile.References;
        }

        public static List<ReferenceConfig> GetInstallableReferences(DatabaseInfo databaseInfo, bool onlyInstalled = false)
        {
            var referencesConfigurations = GetInstallableReferencesConfigs();

            if (databaseInfo is not null)
            {
                // Reloads the file so the flag changes below do not alter the cached list.
                referencesConfigurations = ConfigurationFile.Load(ConfigurationFilePath).References;

                var configurations = GetConfigurations(databaseInfo, onlyInstalled: true);

                foreach (var installerConfiguration in referencesConfigurations)
                {
                    foreach (var referenceConfig in installerConfiguration)
                    {
                        // Only installed configurations are searched, so a reference with no match
                        // keeps the flags read from the file.
                        var configuration = configurations.FirstOrDefault(x => x.Caption.Equals(referenceConfig.Caption));

                        if (configuration is not null)
                        {
                            referenceConfig.Installed = configuration.Installed;
                            referenceConfig.Included = configuration.Included;
                        }
                    }
                }

                if (onlyInstalled)
                {
                    // Keeps a group when at least one of its references is installed. For example,
                    // a group holding one installed reference and one unmatched reference is kept.
                    referencesConfigurations = referencesConfigurations.Where(x => x.Any(y => y.Installed)).ToList();
                }
            }

            return referencesConfigurations;
        }
    }
}
