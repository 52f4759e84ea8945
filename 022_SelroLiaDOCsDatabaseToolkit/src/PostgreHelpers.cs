/*
 * Finds PostgreSQL installations by scanning several HKLM registry roots in two passes per root.
 * The first pass builds server items from keys that hold base and data directories, service ID,
 * super user and version, with port 5432 as the default. The second pass reads keys whose Product
 * Code equals a collected service ID and overwrites that item's port. The port pass needs the
 * items from the first pass, so a dictionary keyed by service ID is rebuilt after each root.
 * Errors are logged and not rethrown, so the caller receives whatever was found.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.ShellExtension;

namespace SelroLia.DOCs.DatabaseToolkit
{
    public static class PostgrePathHelper
    {
        /// <summary>
        /// The three Wow6432Node entries are read through the same base key as the native entry.
        /// </summary>
        private static readonly List<string> _postgreRegistryKeys = new List<string>
        {
            @"SOFTWARE\PostgreSQL",
            @"SOFTWARE\Wow6432Node\PostgreSQL",
            @"SOFTWARE\Wow6432Node\PostgresPro",
            @"SOFTWARE\Wow6432Node\Postgres Professional"
        };

        public static List<PostgreSqlServerItem> FindPostgreSqls()
        {
            var result = new List<PostgreSqlServerItem>();

            try
            {
                // On a 64-bit OS the 64-bit view is opened explicitly, so the Wow6432Node paths
                // resolve as written.
                using (var registry = Wow64.Is64BitOperatingSystem
                    ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                {
                    foreach (var key in _postgreRegistryKeys)
                    {
                        FindPostgreSqlsInRegistryKey(registry, key, result);

                        // The dictionary shares its item objects with result, so port updates made
                        // through it show up in the returned list. If two items share a service
                        // ID, ToDictionary throws, and the outer catch then ends the whole scan.
                        var stringKeyResult = result.ToDictionary(item => item.ServiceID, value => value);
                        // Port keys are searched under the same root, but can update any item
                        // collected so far, including items found under earlier roots.
                        FindPostgreSqlPortsInRegistryKey(registry, key, stringKeyResult);
                    }
                }
            }
            catch (Exception e)
            {
                ToolkitLogger.NLog.Error(e);
            }

            LogFindResult(result);
            return result;
        }

        private static void LogFindResult(List<PostgreSqlServerItem> findedItems)
        {
            if (findedItems.Count > 0)
            {
                ToolkitLogger.NLog.Info(Environment.NewLine);
                ToolkitLogger.NLog.Info("PostgreSql installations :");
                findedItems.ForEach(LogPostgreSqlServerItem);
                ToolkitLogger.NLog.Info(Environment.NewLine);
            }
            else
            {
                ToolkitLogger.NLog.Warn("PostgreSql installations : NOT FOUND");
            }
        }

        /// <summary>
        /// Uses NLog's structured message template, so each placeholder is filled from the argument
        /// in the same position.
        /// </summary>
        private static void LogPostgreSqlServerItem(PostgreSqlServerItem pgServerItem)
        {
            ToolkitLogger.NLog.Info(
                "PostgreSql server: " +
                "ServiceID={ServiceID}; " +
                "Version={Version}; " +
                "ServicePort={ServicePort}; " +
                "Path={Path}; " +
                "DataPath={DataPath}",
                pgServerItem.ServiceID, pgServerItem.Version, pgServerItem.ServicePort, pgServerItem.Path, pgServerItem.DataPath);
        }

        private static void FindPostgreSqlsInRegistryKey(RegistryKey registry, string keyName, ICollection<PostgreSqlServerItem> findedItems)
        {
            try
            {
                // A root that does not exist opens as null. Any exception during this pass is
                // logged here, so the caller still runs the port pass and moves on to the next
                // root.
                using (var key = registry.OpenSubKey(keyName))
                {
                    var serverKeys = key.RecursiveEnumKeys(
                        child => (child.ValueCount > 0) &&
                        Directory.Exists(child.GetValue("Base Directory", string.Empty) as string) &&
                        Directory.Exists(child.GetValue("Data Directory", string.Empty) as string) &&
                        !string.IsNullOrEmpty(child.GetValue("Service ID", string.Empty) as string) &&
                        !string.IsNullOrEmpty(child.GetValue("Super User", string.Empty) as string) &&
                        !string.IsNullOrEmpty(child.GetValue("Version", string.Empty) as string)
                    );

                    // Собираем пути для ответного сообщения:
                    foreach (var serverKey in serverKeys)
                    {
                        // The port starts at 5432 and is replaced only if a matching port key is
                        // found later.
                        var serverItem = new PostgreSqlServerItem(serverKey.GetValue("Base Directory", string.Empty) as string)
                        {
                            DataPath = serverKey.GetValue("Data Directory", string.Empty) as string,
                            ServiceID = serverKey.GetValue("Service ID", string.Empty) as string,
                            Version = serverKey.GetValue("Version", string.Empty) as string,
                            ServicePort = 5432
                        };

                        // Equality compares Path ignoring case, so a second key that points at the
                        // same base directory is ignored, even with a different service ID.
                        if (!findedItems.Contains(serverItem))
                        {
                            findedItems.Add(serverItem);
                        }

                        serverKey.Dispose();
                    }

                    serverKeys.Clear();
                }
            }
            catch (Exception e)
            {
                ToolkitLogger.NLog.Error(e);
            }
        }

        private static void FindPostgreSqlPortsInRegistryKey(RegistryKey registry, string keyName, IReadOnlyDictionary<string, PostgreSqlServerItem> serversDict)
        {
            try
            {
                using (var key = registry.OpenSubKey(keyName))
                {
                    // A port key must store Port as an int above zero. It must also name a service
                    // account, a superuser and a product code.
                    var portKeys = key.RecursiveEnumKeys(child =>
                        (child.ValueCount > 0) &&
                        Directory.Exists(child.GetValue("Data Directory", string.Empty) as string) &&
                        !string.IsNullOrEmpty(child.GetValue("Service Account", string.Empty) as string) &&
                        !string.IsNullOrEmpty(child.GetValue("Database Superuser", string.Empty) as string) &&
                        !string.IsNullOrEmpty(child.GetValue("Product Code", string.Empty) as string) &&
                        ((int)child.GetValue("Port", 0) > 0)
                        );

                    // Обновляем порты, т.к. они хранятся в отдельном ключе:
                    foreach (var portKey in portKeys)
                    {
                        var productCode = portKey.GetValue("Product Code", string.Empty) as string;
                        // The 5432 fallback is never used, because the filter already required a
                        // positive Port value.
                        var portValue = (int)portKey.GetValue("Port", 5432);

                        // Product codes that match no service ID are skipped; a match writes into
                        // the shared item.
                        if (serversDict.ContainsKey(productCode))
                        {
                            serversDict[productCode].ServicePort = portValue;
                        }

                        portKey.Dispose();
                    }

                    portKeys.Clear();
                }
            }
            catch (Exception e)
            {
                ToolkitLogger.NLog.Error(e);
            }
        }
    }

    public sealed class PostgreSqlServerItem
    {
        /// <summary>
        /// The localized labels are read once, when the type is first used.
        /// </summary>
        private static readonly string _portLocalizedString = SelroLia.DOCs.ServerResources.Strings.Texts.Port;
        private static readonly string _versionLocalizedString = SelroLia.DOCs.ServerResources.Strings.Texts.Version;

        public PostgreSqlServerItem(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string DataPath { get; set; }
        public string ServiceID { get; set; }
        public int ServicePort { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Returns an empty string when Path or Version is missing. Otherwise path C:\PG, port 5433
        /// and version 13 give 'C:\PG  (label 5433, label 13)', with the localized labels in place
        /// of 'label'.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Path) || string.IsNullOrEmpty(Version))
            {
                return "";
            }

            return $"{Path}  ({_portLocalizedString} {ServicePort}, {_versionLocalizedString} {Version})";
        }

        public override int GetHashCode()
        {
            // All items without a path share hash 0.
            if (string.IsNullOrEmpty(Path))
            {
                return 0;
            }

            return Path.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var serverItem = obj as PostgreSqlServerItem;
            // Only Path is compared, ignoring case; data path, service ID, port and version are
            // not compared.
            return serverItem != null && string.Compare(Path, serverItem.Path, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
