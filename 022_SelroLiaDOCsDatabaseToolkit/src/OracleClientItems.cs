/*
 * Finds Oracle installations on the local machine by walking two registry roots under HKLM and
 * turning matching subkeys into home objects. OracleHomesFinder first collects OracleServerHome
 * entries for keys that describe a full server. When asked, it then adds OracleClientHome entries
 * for keys that have a usable home and home name. Both kinds require expdp.exe and impdp.exe in
 * the home's Bin folder. The Equals overrides decide which entries count as duplicates while the
 * shared result list is filled, and ToString builds the caption for each home. Errors are logged
 * rather than thrown, so callers receive a list, possibly empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.ShellExtension;

namespace SelroLia.DOCs.DatabaseToolkit
{
    /// <summary>
    /// Клиентский установленный дом Oracle. Реестровая запись формата: HKLM/SOFTWARE/Wow64432Node/Oracle/KEY_HomeXXX.
    /// </summary>
    public class OracleClientHome
    {
        /// <summary>
        /// The home name stays null here, which makes ToString return only the path.
        /// </summary>
        public OracleClientHome(string pathHome)
        {
            PathHome = pathHome;
        }

        public OracleClientHome(string pathHome, string homeName)
            : this(pathHome)
        {
            HomeName = homeName;
        }

        public string PathHome { get; }

        public string HomeName { get; }

        public override string ToString()
        {
            // Without both a path and a name, the caption falls back to the bare path, which may
            // itself be null or empty.
            if (string.IsNullOrEmpty(PathHome) || string.IsNullOrEmpty(HomeName))
            {
                return PathHome;
            }

            // With name N and path P the result is the localized caption, a colon, then '<b>N</b>'
            // @ 'P'. The <b> tags stay in the string.
            var clientHomePrefix = SelroLia.DOCs.ServerResources.Strings.Texts.OracleClientItemCaption;
            return
                $"{clientHomePrefix}: '<b>{HomeName}</b>' @ '{PathHome}'";
        }

        public override int GetHashCode()
        {
            // All homes without a path share hash 0.
            if (string.IsNullOrEmpty(PathHome))
            {
                return 0;
            }

            return PathHome.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime types must match, so a client home never equals a server home with
            // the same path, and null is never equal.
            if (obj?.GetType() != GetType())
            {
                return false;
            }

            var c = obj as OracleClientHome;
            // Paths are compared ordinally and ignoring case, so 'C:\Oracle' and 'c:\oracle' are
            // the same home. The home name is not compared.
            return c != null && string.Compare(PathHome, c.PathHome, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }

    public static class OracleHomesFinder
    {
        /// <summary>
        /// Both the native branch and the Wow6432Node branch are searched, so homes registered
        /// under either path are found.
        /// </summary>
        private static readonly List<string> _oracleRegistryKeys = new List<string>
        {
            @"SOFTWARE\Oracle",
            @"SOFTWARE\Wow6432Node\Oracle"
        };

        /// <summary>
        /// Найти все установленные в ОС экземпляры клиентов/серверов Oracle.
        /// </summary>
        public static List<OracleClientHome> FindOracleHomes(bool includeClientHomes)
        {
            var result = new List<OracleClientHome>();

            try
            {
                // On a 64-bit OS the 64-bit view is opened explicitly, so both listed paths
                // resolve as written; otherwise the default view is used.
                using (var registry = Wow64.Is64BitOperatingSystem
                    ? Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64)
                    : Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default))
                {
                    foreach (var f in _oracleRegistryKeys)
                    {
                        // Each root key is disposed after its search. A root that does not exist
                        // in the registry opens as null and is handed on as null.
                        using (var firstKey = registry.OpenSubKey(f))
                        {
                            // Matches from both roots go into the one shared result list.
                            // Duplicates across roots are filtered by the Contains checks inside.
                            FindHomesInRegistryKey(firstKey, includeClientHomes, result);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ToolkitLogger.NLog.Error(e);
            }

            // Logging runs even when the registry search threw, and reports whatever was collected
            // before the failure.
            LogFindResult(result);
            return result;
        }

        private static void LogFindResult(List<OracleClientHome> result)
        {
            if (result.Count > 0)
            {
                ToolkitLogger.NLog.Info(Environment.NewLine);
                ToolkitLogger.NLog.Info("Oracle homes:");
                result.ForEach(LogOracleClientItem);
                ToolkitLogger.NLog.Info(Environment.NewLine);
            }
            else
            {
                ToolkitLogger.NLog.Warn("Oracle homes: NOT FOUND");
            }
        }

        /// <summary>
        /// Runs the server pass first and the client pass second. Equals compares runtime types, so
        /// a key that matches both filters adds one server entry and one client entry for the same
        /// home.
        /// </summary>
        private static void FindHomesInRegistryKey(Microsoft.Win32.RegistryKey registry, bool includeClientHomes, IList<OracleClientHome> oracleClientItems)
        {
            try
            {
                // Oracle Instant Client не содержит необходимых ключей в реестре.
                var serverKeys = registry.RecursiveEnumKeys(child =>
                        (child.ValueCount > 0) &&
                        !string.IsNullOrEmpty((child.GetValue("ORACLE_HOME", string.Empty) as string)) &&
                        Directory.Exists(child.GetValue("ORACLE_BASE", string.Empty) as string) &&
                        Directory.Exists(child.GetValue("ORACLE_HOME", string.Empty) as string) &&
                        Directory.Exists(Path.Combine(child.GetValue("ORACLE_HOME", string.Empty) as string, "Bin")) &&
                        File.Exists(Path.Combine(child.GetValue("ORACLE_HOME", string.Empty) as string, "Bin", "expdp.exe")) &&
                        File.Exists(Path.Combine(child.GetValue("ORACLE_HOME", string.Empty) as string, "Bin", "impdp.exe")) &&
                        !string.IsNullOrEmpty(child.GetValue("ORACLE_SID", string.Empty) as string) &&
                        !string.IsNullOrEmpty(child.GetValue("ORACLE_HOME_NAME", string.Empty) as string)
                    );

                // Each returned key is disposed once its values have been read.
                foreach (var serverKey in serverKeys)
                {
                    var baseFolder = serverKey.GetValue("ORACLE_BASE", string.Empty) as string;
                    var homeFolder = serverKey.GetValue("ORACLE_HOME", string.Empty) as string;
                    var sid = serverKey.GetValue("ORACLE_SID", string.Empty) as string;
                    // ORACLE_BUNDLE_NAME is not required by the filter, so it may be empty, and
                    // then the server caption falls back to the base path.
                    var bundleName = serverKey.GetValue("ORACLE_BUNDLE_NAME", string.Empty) as string;

                    var item = new OracleServerHome(baseFolder, homeFolder, sid, bundleName);
                    // Contains uses the overridden Equals, so a server home already listed with
                    // the same ORACLE_HOME, in any letter case, is skipped.
                    if (!oracleClientItems.Contains(item))
                    {
                        oracleClientItems.Add(item);
                    }
                    serverKey.Dispose();
                }

                serverKeys.Clear();

                // Установленный клиент Oracle в дом Oracle.
                if (includeClientHomes)
                {
                    // The client filter drops the ORACLE_BASE and ORACLE_SID requirements. It
                    // keeps the Bin folder, both tools and the home name.
                    var clientKeys = registry.RecursiveEnumKeys(child =>
                        (child.ValueCount > 0) &&
                        !string.IsNullOrEmpty(child.GetValue("ORACLE_HOME", string.Empty) as string) &&
                        Directory.Exists(child.GetValue("ORACLE_HOME", string.Empty) as string) &&
                        Directory.Exists(Path.Combine(child.GetValue("ORACLE_HOME", string.Empty) as string, "Bin")) &&
                        File.Exists(Path.Combine(child.GetValue("ORACLE_HOME", string.Empty) as string, "Bin", "expdp.exe")) &&
                        File.Exists(Path.Combine(child.GetValue("ORACLE_HOME", string.Empty) as string, "Bin", "impdp.exe")) &&
                        !string.IsNullOrEmpty(child.GetValue("ORACLE_HOME_NAME", string.Empty) as string)
                    );

                    foreach (var clientKey in clientKeys)
                    {
                        var homeFolder = clientKey.GetValue("ORACLE_HOME", string.Empty) as string;
                        var homeName = clientKey.GetValue("ORACLE_HOME_NAME", string.Empty) as string;
                        var item = new OracleClientHome(homeFolder, homeName);

                        if (!oracleClientItems.Contains(item))
                        {
                            oracleClientItems.Add(item);
                        }

                        clientKey.Dispose();
                    }

                    clientKeys.Clear();
                }
            }
            catch (Exception e)
            {
                ToolkitLogger.NLog.Error(e);
            }
        }

        private static void LogOracleClientItem(OracleClientHome oracleClientItem)
        {
            ToolkitLogger.NLog.Info($"OracleItem type: {oracleClientItem.GetType().Name}");
            // Server homes log three extra values before the shared name and path lines.
            var serverItem = oracleClientItem as OracleServerHome;
            if (serverItem != null)
            {
                ToolkitLogger.NLog.Info($" ORACLE_BUNDLE_NAME = '{serverItem.BundleName}'");
                ToolkitLogger.NLog.Info($" ORACLE_BASE = '{serverItem.PathBase}'");
                ToolkitLogger.NLog.Info($" ORACLE_SID = '{serverItem.SID}'");
            }

            ToolkitLogger.NLog.Info($" ORACLE_HOME_NAME = '{oracleClientItem.HomeName}'");
            ToolkitLogger.NLog.Info($" ORACLE_HOME = '{oracleClientItem.PathHome}'");
        }
    }

    /// <summary>
    /// Серверный экземпляр Oracle Database. Собирается на основе информации из реестра. Реестровая запись формата: HKLM/SOFTWARE/Oracle/KEY_HomeXXX.
    /// </summary>
    public sealed class OracleServerHome : OracleClientHome
    {
        /// <summary>
        /// Конструктор для WinForm-версии настройки сервера.
        /// </summary>
        public OracleServerHome(string pathHome) : base(pathHome)
        {
            // With only a home path, the base path is set to that same path, and SID and bundle
            // name stay null.
            PathBase = pathHome;
        }

        /// <param name="pathBase">Путь к домашней папке Oracle Database](ORACLE_BASE)</param>
        /// <param name="pathHome">Путь к папке Oracle Database (ORACLE_HOME)</param>
        /// <param name="sid">Екземпляр СУБД(ORACLE_SID)</param>
        /// <param name="bundleName">Версия клиента(ORACLE_BUNDLE_NAME)</param>
        public OracleServerHome(string pathBase, string pathHome, string sid, string bundleName) : base(pathHome)
        {
            PathBase = pathBase;
            SID = sid;
            BundleName = bundleName;
        }

        /// <summary>
        /// Путь к домашней папке Oracle Database.
        /// </summary>
        public string PathBase { get; }

        /// <summary>
        /// Екземпляр СУБД.
        /// </summary>
        public string SID { get; }

        /// <summary>
        /// Версия клиента.
        /// </summary>
        public string BundleName { get; }

        public override string ToString()
        {
            // Without a base path or a bundle name, the caption is just the base path, which may
            // be null.
            if (string.IsNullOrEmpty(PathBase) || string.IsNullOrEmpty(BundleName))
            {
                return PathBase;
            }

            // The result is the caption, the SID in bold, the home path, then the bundle name in a
            // smaller bold span. The SID is not checked here and may be null.
            var serverHomePrefix = SelroLia.DOCs.ServerResources.Strings.Texts.OracleServerItemCaption;
            return
                $"{serverHomePrefix}: '<b>{SID}</b>' @ '{PathHome}' <size=-1><b>({BundleName})</b></size>";
        }

        public override int GetHashCode()
        {
            // The hash follows the base path, and falls back to the home-path hash when the base
            // path is empty.
            if (string.IsNullOrEmpty(PathBase))
            {
                return base.GetHashCode();
            }

            return PathBase.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj?.GetType() != GetType())
            {
                return false;
            }

            var serverItem = obj as OracleServerHome;
            // Equality compares only the home path, ignoring case; base path, SID and bundle name
            // are ignored.
            return serverItem != null && string.Compare(PathHome, serverItem.PathHome, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
