/*
 * Writes the nine SetupSwitches flags to a registry key and reads them back, each under its own
 * fixed value name. Save and Load use the same constant names, so values written by Save are read
 * back by Load.
 */
using Microsoft.Win32;
using SelroLia.DOCs.ServerSetup.Configuration;


namespace SelroLia.DOCs.ServerSetup.Actions.Extensions
{
   public static class SetupSwitchesExtension
    {
        private const string _setupDatabaseKey = "SetupDatabase";
        private const string _setupAplicationServerKey = "SetupServer";
        private const string _setupFileServerKey = "SetupFileServer";
        private const string _setupCachingFileServerKey = "SetupCachingFileServer";
        private const string _setupEventServiceKey = "SetupEventService";
        private const string _startServicesKey = "StartServices";
        private const string _setupFileConversionServerKey = "SetupFileConversionServer";
        private const string _linkAccount = "LinkAccount";
        private const string _refreshAccessCache = "RefreshAccessCache";

        /// <summary>
        /// RegistryKey.SetValue stores a bool as a string value holding "True" or "False", because
        /// it writes non-integer objects through ToString. The key must have been opened writable.
        /// </summary>
        public static void Save(this SetupSwitches config, RegistryKey registryKey)
        {
            registryKey.SetValue(_setupDatabaseKey, config.SetupDatabase);
            registryKey.SetValue(_setupAplicationServerKey, config.SetupApplicationServer);
            registryKey.SetValue(_setupFileServerKey, config.SetupFileServer);
            registryKey.SetValue(_setupCachingFileServerKey, config.SetupCachingFileServer);
            registryKey.SetValue(_setupEventServiceKey, config.SetupEventService);
            registryKey.SetValue(_startServicesKey, config.StartServices);
            registryKey.SetValue(_setupFileConversionServerKey, config.SetupFileConversionService);
            registryKey.SetValue(_linkAccount, config.LinkAdmin);
            registryKey.SetValue(_refreshAccessCache, config.RefreshAccesses);
        }


        /// <summary>
        /// Each flag's current value is passed as the GetValue default, so a missing registry value
        /// leaves that flag as it was. For example, with no LinkAccount value, LinkAdmin keeps its
        /// prior setting.
        /// </summary>
        public static void Load(this SetupSwitches config, RegistryKey registryKey)
        {
            // Convert.ToBoolean accepts the "True"/"False" strings that Save writes. Any other
            // text makes it throw FormatException, and by then the flags assigned on earlier lines
            // have already been overwritten.
            config.SetupDatabase = System.Convert.ToBoolean(registryKey.GetValue(_setupDatabaseKey, config.SetupDatabase));
            config.SetupApplicationServer = System.Convert.ToBoolean(registryKey.GetValue(_setupAplicationServerKey, config.SetupApplicationServer));
            config.SetupFileServer = System.Convert.ToBoolean(registryKey.GetValue(_setupFileServerKey, config.SetupFileServer));
            config.SetupCachingFileServer = System.Convert.ToBoolean(registryKey.GetValue(_setupCachingFileServerKey, config.SetupCachingFileServer));
            config.SetupEventService = System.Convert.ToBoolean(registryKey.GetValue(_setupEventServiceKey, config.SetupEventService));
            config.StartServices = System.Convert.ToBoolean(registryKey.GetValue(_startServicesKey, config.StartServices));
            config.SetupFileConversionService = System.Convert.ToBoolean(registryKey.GetValue(_setupFileConversionServerKey, config.SetupFileConversionService));
            config.LinkAdmin = System.Convert.ToBoolean(registryKey.GetValue(_linkAccount, config.LinkAdmin));
            config.RefreshAccesses = System.Convert.ToBoolean(registryKey.GetValue(_refreshAccessCache, config.RefreshAccesses));
        }

    }
}
