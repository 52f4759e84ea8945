/*
 * Finds and reads the product's settings in the Windows registry, trying the HKLM location first
 * and then HKCU. Keys returned by OpenSettingsKey and OpenRootRegistryKey belong to the caller.
 * ReadFromSharedSettings disposes the keys it opens itself but never a root key passed in.
 */
using System;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.ShellExtension;

using Microsoft.Win32;

namespace SelroLia.DOCs.DatabaseToolkit
{
    /// <summary>
    /// Методы для работы с реестровыми записями.
    /// </summary>
    public static class RegistrySettingsHelper
    {
        /// <summary>
        /// Название реестровый подраздел актуального экземпляра WinDOCSServerConfiguration
        /// </summary>
        public static string GetSettingsKey()
        {
            RegistryKey localInstance = null;
            try
            {
                localInstance =
                    Registry.LocalMachine.OpenSubKey(ProductConfiguration.LocalMachineRegistryKey) ??
                    Registry.CurrentUser.OpenSubKey(ProductConfiguration.RegistryKey);

                // Only the full key name is returned, starting with the hive name, for example
                // HKEY_LOCAL_MACHINE. The key itself is disposed in finally, and an empty string
                // means neither location exists.
                return localInstance?.Name ?? string.Empty;
            }
            finally
            {
                localInstance?.Dispose();
            }
        }

        /// <summary>
        /// Открыть указанный реестровый ключ актуального экземпляра WinDOCSServerConfiguration
        /// </summary>
        /// <param name="key">Родительский реестровый ключ. Если NULL - будет открыт корневой KEY.</param>
        /// <param name="subKeyName">Дочерний реестровый ключ для открытия.</param>
        /// <param name="writable">Флаг права на запись. Использовать только в случае отката настроек БД к заводским при переподключении к БД.</param>
        public static RegistryKey OpenSettingsKey(RegistryKey key = null, string subKeyName = "ServerSetup", bool writable = false)
        {
            RegistryKey keyToReturn;
            if (key == null)
            {
                // Returns null when the subkey exists in neither hive; a non-null result must be
                // disposed by the caller.
                keyToReturn = Registry.LocalMachine.OpenSubKey(ProductConfiguration.LocalMachineRegistryKey + @"\" + subKeyName, writable) ??
                  Registry.CurrentUser.OpenSubKey(ProductConfiguration.RegistryKey + @"\" + subKeyName, writable);
            }
            else
            {
                // When a parent key is given there is no hive fallback, and the parent is not
                // disposed.
                keyToReturn = key.OpenSubKey(subKeyName, writable);
            }

            return keyToReturn;
        }

        public static RegistryKey OpenRootRegistryKey()
        {
            try
            {
                RegistryKey root = Wow64.Is64BitOperatingSystem
                    ? RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)
                    : RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);

                // The HKLM branch is reached only if opening the HKCU base key returned null.
                if (root == null)
                {
                    root = Wow64.Is64BitOperatingSystem
                    ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                }

                return root;
            }
            catch (Exception e)
            {
                ToolkitLogger.NLog.Error(e);
            }

            // Null is returned when opening a base key throws; the error is logged first.
            return null;
        }

        public static object ReadFromSharedSettings(string subKeyName, string valueName)
        {
            // A null root is handled by the overload below, which returns null for it.
            using (var rootKey = OpenRootRegistryKey())
            {
                return ReadFromSharedSettings(rootKey, subKeyName, valueName);
            }
        }

        public static object ReadFromSharedSettings(RegistryKey rootKey, string subKeyName, string valueName)
        {
            if (rootKey == null)
            {
                return null;
            }

            try
            {
                // Path.Combine joins the fixed shared-settings path and the subkey name with a
                // backslash on Windows.
                subKeyName = Path.Combine(@"SOFTWARE\IxviVel\Shared Settings", subKeyName);
                using (var key = rootKey.OpenSubKey(subKeyName))
                {
                    if (key != null)
                    {
                        // GetValue yields null when the value is missing.
                        return key.GetValue(valueName);
                    }
                }
            }
            catch
            {
                // ignored
            }

            // Returns 0 when the subkey is absent or reading it throws. This differs from the null
            // returned for a missing root or a missing value.
            return 0;
        }
    }
}
