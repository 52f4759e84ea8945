using System;
using System.IO;

using Microsoft.Win32;

namespace SelroLia.DOCs.Common.Configuration
{
    /// <summary>
    /// Opens the settings of a service: the local machine registry on Windows, an XML settings file
    /// elsewhere. Returns null when the settings do not exist and are opened read-only.
    /// </summary>
    public static class ConfigurationProvider
    {
        /// <summary>
        /// registryKey is relative to HKEY_LOCAL_MACHINE; configFilePath is used off Windows.
        /// </summary>
        public static IConfiguration GetPlatformDependentConfiguration(string registryKey, string configFilePath, bool writable)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return RegistryConfiguration.Open(Registry.LocalMachine, registryKey, writable);

            return FileConfiguration.Open(configFilePath, writable);
        }

        /// <summary>
        /// keyName is a full registry key name as RegistryKey.Name gives it, e.g.
        /// "HKEY_LOCAL_MACHINE\SOFTWARE\...\Server"; without a hive it is taken under
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        public static IConfiguration FromRegistry(string keyName, bool writable)
        {
            if (keyName == null)
                throw new ArgumentNullException(nameof(keyName));

            // Callers join key names with Path.Combine, which puts '/' between them off Windows.
            if (Path.DirectorySeparatorChar == '/')
                keyName = keyName.Replace('/', '\\');

            RegistryKey hive = Registry.LocalMachine;
            string subKey = keyName;
            int separator = keyName.IndexOf('\\');
            string first = separator < 0 ? keyName : keyName.Substring(0, separator);
            RegistryHive? parsedHive = ParseHive(first);
            if (parsedHive.HasValue)
            {
                hive = RegistryKey.OpenBaseKey(parsedHive.Value, RegistryView.Default);
                subKey = separator < 0 ? string.Empty : keyName.Substring(separator + 1);
            }

            return RegistryConfiguration.Open(hive, subKey, writable);
        }

        private static RegistryHive? ParseHive(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return RegistryHive.LocalMachine;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return RegistryHive.CurrentUser;
                case "HKEY_USERS":
                    return RegistryHive.Users;
                case "HKEY_CLASSES_ROOT":
                    return RegistryHive.ClassesRoot;
                case "HKEY_CURRENT_CONFIG":
                    return RegistryHive.CurrentConfig;
                default:
                    return null;
            }
        }
    }
}
