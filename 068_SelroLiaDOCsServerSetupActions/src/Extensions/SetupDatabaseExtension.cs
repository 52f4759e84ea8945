/*
 * Copies database setup settings between a SetupDatabaseInfo and a registry key as named values.
 * Load reads each value with the object's current field as the default, so missing values leave
 * settings unchanged. Save writes every field back under the same names in matching formats, so a
 * Save followed by a Load restores the same settings.
 */
using Microsoft.Win32;
using System.Text;
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Setup;

namespace SelroLia.DOCs.ServerSetup.Actions.Extensions
{
    using Convert = System.Convert;

    public static class SetupDatabaseExtension
    {
        /// <summary>
        /// Registry value names shared by Load and Save; renaming one orphans values already
        /// written.
        /// </summary>
        private const string _databaseFolderKey = "BasePath";
        private const string _databaseNameKey = "NewBase";
        private const string _databasePasswordKey = "NewUserPassword";
        private const string _platformKey = "Platform";
        private const string _serverKey = "Server";
        private const string _loginKey = "Login";
        private const string _authenticationKey = "Authentication";
        private const string _databasePortKey = "DatabasePort";

        public static void Load(this SetupDatabaseInfo config, RegistryKey registryKey)
        {
            config.DatabaseFolder = Convert.ToString(registryKey.GetValue(_databaseFolderKey, config.DatabaseFolder));
            config.DatabaseName = Convert.ToString(registryKey.GetValue(_databaseNameKey, config.DatabaseName));
            // The password is stored as binary UTF-8 bytes; if the value is absent or not binary,
            // the current password is kept.
            if (registryKey.GetValue(_databasePasswordKey) is byte[] passwordBytes) config.DatabasePassword = Encoding.UTF8.GetString(passwordBytes);
            // Platform is stored as the enum name; a value that does not parse leaves Platform
            // unchanged.
            if (Enum.TryParse(registryKey.GetValue(_platformKey, config.Platform)?.ToString(), out DatabaseServerType outDatabaseServerType)) config.Platform = outDatabaseServerType;
            config.Server = Convert.ToString(registryKey.GetValue(_serverKey, config.Server));
            config.User = Convert.ToString(registryKey.GetValue(_loginKey, config.User ?? string.Empty));
            // Stored as an integer 1 or 0; any nonzero value reads back as true.
            config.UseWindowsIdentity = Convert.ToBoolean(registryKey.GetValue(_authenticationKey, config.UseWindowsIdentity ? 1 : 0));
            config.Port = Convert.ToInt32(registryKey.GetValue(_databasePortKey, config.Port));
        }

        public static void Save(this SetupDatabaseInfo config, RegistryKey registryKey)
        {
            registryKey.SetValue(_databaseFolderKey, config.DatabaseFolder ?? string.Empty);
            registryKey.SetValue(_databaseNameKey, config.DatabaseName);
            // Written as Binary so that the byte[] check in Load recognises it.
            registryKey.SetValue(_databasePasswordKey, Encoding.UTF8.GetBytes(config.DatabasePassword), RegistryValueKind.Binary);
            registryKey.SetValue(_platformKey, config.Platform.ToString());
            registryKey.SetValue(_serverKey, config.Server);
            registryKey.SetValue(_loginKey, config.User ?? string.Empty);
            registryKey.SetValue(_authenticationKey, config.UseWindowsIdentity ? 1 : 0);
            registryKey.SetValue(_databasePortKey, config.Port);
        }
    }
}
