/*
 * Finds an installed SelroLia CAD, makes its assemblies loadable, and opens an API session for the
 * plugin. Initialize picks the install folder from the per-user registry options first, then from
 * a server global parameter, and last from a scan of the machine registry for the newest suitable
 * installation. It stores that folder in _folders, which the AssemblyResolve handler searches for
 * any assembly the runtime cannot find. InitializeSelroLiaCADAPI then reads the loaded API
 * version, fills in session settings that depend on that version, and starts the session.
 * Terminate ends the session and clears _folders. Every member works on the same static state, and
 * a non-null _folders is what marks the loader as initialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Workspaces.Folders;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model;
using static SelroLia.Application;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCsFilePreview
{
    /// <summary>
    /// Реализует загрузку необходимых для работы плагина библиотек.
    /// </summary>
    public static class APILoader
    {
        /// <summary>
        /// Subkey under the product's per-user registry key that holds the options read by
        /// GetUserDefinedPath and GetFileLinksAutoRefresh.
        /// </summary>
        private const string OptionsKey = "Options";
        /// <summary>
        /// Used both as a per-user registry value holding an install folder and as a server global
        /// parameter name, whose value may be a folder or a major version number.
        /// </summary>
        private const string UserDefinedCADVersionKey = "CADFilePreviewerPath";
        private const string UserDefinedFileLinksAutoRefreshKey = "CADFileLinksAutoRefresh";

        /// <summary>
        /// Older value name, read only when the current value is empty or names a folder that does
        /// not exist.
        /// </summary>
        private const string UserDefinedCADVersionKeyOLD = "CADReportGeneratorPath";

        /// <summary>
        /// Value under each version key in the machine registry that holds the folder containing
        /// the kernel libraries.
        /// </summary>
        private const string SetupPathKey = "SetupHelpPath";

        /// <summary>
        /// Kernel library looked for when SelroLiaKernel.dll is absent; the found kernel's version
        /// information is what ranks installations.
        /// </summary>
        private const string TFKernelFileName = "TFKernel.dll";
        private const string SelroLiaKernelFileName = "SelroLiaKernel.dll";
        /// <summary>
        /// Presence of this library marks an installation with 3D support, which is preferred over
        /// installations without it.
        /// </summary>
        private const string TF3DObjectsFileName = "TF3Dobjects.dll";
        private const string SelroLiaFileName = "SelroLia.exe";

        /// <summary>
        /// Folders searched by AssemblyResolve and also the initialization flag: null until
        /// Initialize succeeds, and null again after Terminate or a failed session start.
        /// </summary>
        private static List<string> _folders;
        private static bool _useObsoleteAPI;

        /// <summary>
        /// Version of the assembly that defines ApplicationSessionSetup, recorded during
        /// initialization and used to choose the setup branch.
        /// </summary>
        private static Version _version;
        /// <summary>
        /// Stays null unless the API is version 17 or later and the UI assembly loads.
        /// </summary>
        private static Assembly _uiAssembly;

        public static bool UseObsoleteAPI
        {
            get
            {
                return _useObsoleteAPI;
            }
        }

        public static Version Version
        {
            get
            {
                return _version;
            }
        }

        public static Assembly UIAssembly
        {
            get
            {
                return _uiAssembly;
            }
        }

        public static string ProgramFilePath { get; private set; }

        /// <summary>
        /// Returns true when already initialized or when a session starts. If no installation is
        /// found, it returns false when anyCPUMode is set or canThrow is false, and throws
        /// FileNotFoundException otherwise. A failed session start returns false with the resolver
        /// detached.
        /// </summary>
        public static bool Initialize(bool useUserDefinedVersion = false, bool anyCPUMode = false, bool canThrow = true)
        {
            if (_folders != null)
            {
                return true;
            }

            string path = GetUserDefinedPath();

            string stringVal = String.Empty;
            if (String.IsNullOrEmpty(path))
            {
                // The global parameter is consulted only when the user has set no folder. A rooted
                // value must name an existing folder; any other value stays in stringVal for the
                // version parse below.
                if (TryGetGlobalParameterValue(out stringVal))
                {
                    if (Path.IsPathRooted(stringVal))
                    {
                        path = Directory.Exists(stringVal) ? stringVal : String.Empty;
                    }
                }
            }

            if (String.IsNullOrWhiteSpace(path))
            {
                FileVersionInfo info = null;
                bool reg32 = !Environment.Is64BitProcess;

                // A non-numeric parameter, including a rooted folder that did not exist, gives 0,
                // meaning no preferred major version; a value of "17" asks for the newest 17.x
                // installation.
                int intVersion = int.TryParse(stringVal, out var result) ? result : 0;

                // Here both registry views are scanned and compared, and info is assigned only in
                // the two branches below; when neither assigns it, path stays empty and the method
                // returns false.
                if (anyCPUMode && Environment.Is64BitOperatingSystem)
                {
                    FileVersionInfo cadLatestVersion64 = GetCadLatestVersion(false, intVersion);
                    FileVersionInfo cadLatestVersion32 = GetCadLatestVersion(true, intVersion);
                    if (cadLatestVersion64 != null && (cadLatestVersion32 == null || CompareVersionInfo(cadLatestVersion64, cadLatestVersion32) > 0))
                    {
                        if (reg32)
                            info = cadLatestVersion64;
                    }
                    else if (!reg32)
                    {
                        info = cadLatestVersion32;
                    }
                }
                else
                {
                    // Otherwise only registrations of one bitness are scanned, with the
                    // Wow6432Node view used for a 32-bit process.
                    info = GetCadLatestVersion(reg32, intVersion);
                }

                if (info != null)
                {
                    // The install folder is the one that holds the kernel library whose version
                    // was chosen.
                    path = Path.GetDirectoryName(info.FileName);
                }
            }

            if (string.IsNullOrEmpty(path))
            {
                if (anyCPUMode || !canThrow)
                    return false;

                throw new FileNotFoundException(Strings.Messages.SelroLiaCADNotInstalled);
            }
            else
            {
                ProgramFilePath = Path.Combine(path, SelroLiaFileName);
            }

            // _folders must be set before the resolver is attached and before
            // InitializeSelroLiaCADAPI runs, because both check it. Its non-null state also marks
            // initialization as done.
            _folders = new List<string> { path };

            // Attached before the session is set up, so assemblies the runtime cannot find on its
            // own are looked for in the install folder.
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolve;

            bool initResult = InitializeSelroLiaCADAPI();
            if (!initResult)
            {
                // Undoing both steps leaves the loader uninitialized, so a later Initialize call
                // repeats the whole search.
                AppDomain.CurrentDomain.AssemblyResolve -= AssemblyResolve;
                _folders = null;
                return false;
            }

            DispatcherHelper.Initialize();
            return true;
        }

        #region Вспомогательные методы.

        /// <summary>
        /// Чтение глобального параметра с путём к каталогу установки или номером версии CAD.
        /// </summary>
        /// <param name="value">Значение параметра.</param>
        /// <returns><see langword="true"/> - параметр получен.</returns>
        private static bool TryGetGlobalParameterValue(out string value)
        {
            value = string.Empty;
            // Without a server connection, a global parameter list or the named parameter, value
            // stays empty and the method returns false.
            if (!ServerGateway.IsConnected)
                return false;

            var reference = ServerGateway.Connection.References.GlobalParameters;
            if (reference is null)
                return false;

            var parameter = reference.Find(UserDefinedCADVersionKey);
            if (parameter is null)
                return false;

            value = parameter.Value.GetString();
            // A parameter that exists but holds an empty string also counts as not found.
            return !string.IsNullOrEmpty(value);
        }

        private static string GetUserDefinedPath()
        {
            var path = string.Empty;
            // A missing options key yields an empty string, which sends Initialize on to the
            // global parameter.
            using (var registryKey = Registry.CurrentUser.OpenSubKey(ProductConfiguration.RegistryKey + "\\" + OptionsKey))
            {
                if (registryKey == null)
                    return path;

                path = (string)registryKey.GetValue(UserDefinedCADVersionKey, string.Empty);

                if ((string.IsNullOrEmpty(path) || !Directory.Exists(path)))
                    path = (string)registryKey.GetValue(UserDefinedCADVersionKeyOLD, string.Empty);
            }
            
            return path;
        }

        private static FileVersionInfo GetCadLatestVersion(bool isX32Register, int cadVersion)
        {
            // On a 64-bit OS the 64-bit view is opened and 32-bit registrations are reached
            // through the Wow6432Node subkey; on a 32-bit OS the plain path is always used.
            var registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            var wow6432Node = Environment.Is64BitOperatingSystem & isX32Register ? "Wow6432Node\\" : string.Empty;

            var subKeyPath = $"SOFTWARE\\{wow6432Node}{"Top Systems"}";

            using var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
            using var parentKey = localMachineKey.OpenSubKey(subKeyPath, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
            if (parentKey == null)
            {
                return null;
            }

            // Version subkeys are matched by language prefix, first with the configured language,
            // then with "Eng", and finally with any language.
            var resultList = FindAllCadVersionsInRegistry(parentKey, ProductConfiguration.RegistryLanguageKeyName);

            // Ищем версии по умолчанию.
            if (resultList.Count == 0)
            {
                resultList = FindAllCadVersionsInRegistry(parentKey, "Eng");

                if (resultList.Count == 0)
                {
                    resultList = FindAllCadVersionsInRegistry(parentKey, string.Empty);
                }
            }

            if (resultList.Count == 0)
            {
                return null;
            }

            return GetCadLatestVersion(resultList, cadVersion);
        }

        /// <summary>
        /// Выполняет поиск установок SelroLia CAD в реестре. 
        /// </summary>
        /// <param name="registryKey">Корневой раздел, в котором записаны продукты SelroLia CAD. Пример: HKEY_LOCAL_MACHINE\SOFTWARE\Top Systems.</param>
        private static List<FileVersionInfo> FindAllCadVersionsInRegistry(RegistryKey registryKey, string language)
        {
            var restultVersionsWithPath = new List<CadPathInfo>();
            if (registryKey == null)
                return new List<FileVersionInfo>();

            // Product subkeys whose names contain "ST" anywhere are skipped, and the comparison is
            // case-sensitive.
            var productNames = registryKey.GetSubKeyNames().Where(product => !product.Contains("ST"));

            foreach (var productName in productNames)
            {
                using var productKey = registryKey.OpenSubKey(productName, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
                
                if (productKey == null)
                {
                    continue;
                }

                var versions = productKey.GetSubKeyNames();

                foreach (var version in versions)
                {
                    // An empty language matches every version subkey; otherwise the subkey name
                    // must begin with it under a culture-sensitive comparison.
                    if (string.IsNullOrEmpty(language) || version.StartsWith(language))
                    {
                        using var versionKey = productKey.OpenSubKey(version, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
                        
                        if (versionKey == null)
                        {
                            continue;
                        }

                        // Путь установки DLL'ей SelroLia CAD.
                        var dllPath = versionKey.GetValue(SetupPathKey, string.Empty) as string;
                        if (string.IsNullOrEmpty(dllPath))
                        {
                            continue;
                        }

                        // SelroLiaKernel.dll is checked first and TFKernel.dll is the fallback; a
                        // version folder with neither is ignored.
                        var dllFile = new FileInfo(Path.Combine(dllPath, SelroLiaKernelFileName));
                        if (!dllFile.Exists)
                            dllFile = new FileInfo(Path.Combine(dllPath, TFKernelFileName));

                        if (dllFile.Exists)
                        {
                            var info = new CadPathInfo { Path = dllFile.FullName };
                            dllFile = new FileInfo(Path.Combine(dllPath, TF3DObjectsFileName));
                            if (dllFile.Exists)
                                info.Has3DLib = true;
                            restultVersionsWithPath.Add(info);
                        }
                    }
                }
            }

            // If at least one installation has the 3D library, installations without it are
            // dropped. For example, a 16.0 kernel with 3D and a 17.0 kernel without it leave only
            // 16.0 to rank.
            var with3D = restultVersionsWithPath.Any(info => info.Has3DLib) 
                            ? restultVersionsWithPath.Where(info => info.Has3DLib) : restultVersionsWithPath;
            return with3D.Select(info => FileVersionInfo.GetVersionInfo(info.Path)).ToList();
        }

        /// <summary>
        /// Callers must pass a non-empty list, because First throws on an empty one; a
        /// ProductVersion that Version cannot parse also throws.
        /// </summary>
        public static FileVersionInfo GetCadLatestVersion(List<FileVersionInfo> versions, int cadVersion)
        {
            // Преобразование списка в список пар версия файла - версия продукта.
            var versionsPairs = versions.ConvertAll(v => new { Info = v, Ver = new Version(v.ProductVersion) });

            FileVersionInfo latestVersion = null;
            // For products 16.0.5, 17.0.9 and 17.1.2, cadVersion 17 picks 17.1.2 and cadVersion 16
            // picks 16.0.5. cadVersion 18 matches nothing and falls through to the overall newest,
            // 17.1.2.
            if (cadVersion > 0)
                latestVersion = versionsPairs.Where(x => x.Ver.Major == cadVersion).OrderByDescending(x => x.Ver).FirstOrDefault()?.Info;
            if (latestVersion != null)
                return latestVersion;

            // Сортировка по версии продукта.
            return versionsPairs.OrderByDescending(x => x.Ver).First().Info;
        }

        private static int CompareVersionInfo(FileVersionInfo info1, FileVersionInfo info2)
        {
            // A missing second version counts as older, so any found version wins.
            if (info2 == null)
                return 1;
            return new Version(info1.ProductVersion).CompareTo(new Version(info2.ProductVersion));
        }

        /// <summary>
        /// Регистрация директорий, из которых будет загружена сборка SelroLiaAPI, и выполнение инициализации сессии.
        /// </summary>
        private static bool InitializeSelroLiaCADAPI()
        {
            if (_folders == null)
                throw new InvalidOperationException("Call Initialize first");

            bool hasPDM = SelroLia.PdmFramework.Login.LoginGateway.ExistsPdmFrameworkLibrary();
            var setup = new ApplicationSessionSetup
            {
                Enable3D = true,
                ReadOnly = false,
                PromptToSaveModifiedDocuments = false,
                EnableMacros = true,
                EnableDOCs = hasPDM
            };

            // The version comes from the assembly that actually defines ApplicationSessionSetup,
            // which is the CAD API loaded at run time.
            var apiAssembly = setup.GetType().Assembly.GetName();
            _version = apiAssembly.Version;

            if (_version >= new Version(17, 0, 0, 0))
            {
                LoadSelroLiaCADUIAPI(apiAssembly);
            }

            if (_version >= new Version(12, 0, 64, 39))
                InitializeSessionSetup(setup);
            else if (_version >= new Version(12, 0, 60, 0))
                InitializeSessionSetup_Obsolete1(setup);
            else
                InitializeSessionSetup_Obsolete2(setup);

            // The license follows whether the PDM framework library exists, matching EnableDOCs
            // above.
            setup.ProtectionLicense = hasPDM ? ApplicationSessionSetup.License.DOCs : ApplicationSessionSetup.License.Default;

            // A failed session leaves FileLinksAutoRefresh untouched and makes Initialize roll
            // back.
            if (!InitSession(setup))
            {
                return false;
            }

            FileLinksAutoRefresh = GetFileLinksAutoRefresh();
            return true;
        }

        private static FileLinksRefreshMode GetFileLinksAutoRefresh()
        {
            using (var registryKey = Registry.CurrentUser.OpenSubKey(ProductConfiguration.RegistryKey + "\\" + OptionsKey))
            {
                if (registryKey != null)
                {
                    // A missing value defaults to Auto, and a stored number outside the enum, such
                    // as 99, also ends as Auto.
                    var value = (int)registryKey.GetValue(UserDefinedFileLinksAutoRefreshKey, (int)FileLinksRefreshMode.Auto);

                    if (Enum.IsDefined(typeof(FileLinksRefreshMode), value))
                    {
                        return (FileLinksRefreshMode)value;
                    }
                }

                return FileLinksRefreshMode.Auto;
            }
        }

        // Вызывается только для версий 17 и выше; для более ранних версий UIAssembly остаётся пустым.
        private static void LoadSelroLiaCADUIAPI(AssemblyName apiAssembly)
        {
            try
            {
                // The UI assembly is requested with the same processor architecture and version as
                // the API assembly; any load error is swallowed and UIAssembly stays null.
                _uiAssembly = Assembly.Load(new AssemblyName { Name = "SelroLiaUIAPI", ProcessorArchitecture = apiAssembly.ProcessorArchitecture, Version = apiAssembly.Version });
            }
            catch (Exception)
            {}
        }

        private static void InitializeSessionSetup(ApplicationSessionSetup setup)
        {
            setup.DOCsRegistryKeyName = ProductConfiguration.ProductKey;
        }

        private static void InitializeSessionSetup_Obsolete1(ApplicationSessionSetup setup)
        {
            setup.DOCsProductName = ProductConfiguration.SelroLiaCadProductName;
            
            var docsLanguage = ProductConfiguration.SelroLiaCadLanguage;
            // An unparsable language name falls back to Russian.
            if (!Enum.TryParse(docsLanguage, out Language language))
                language = Language.Russian;
            setup.DOCsLanguage = language;
        }

        private static void InitializeSessionSetup_Obsolete2(ApplicationSessionSetup setup)
        {
            // Only this branch sets UseObsoleteAPI, which marks API versions below 12.0.60.0.
            _useObsoleteAPI = true;
            setup.DOCsAPIVersion = ApplicationSessionSetup.DOCsVersion.SelroLia90;
        }

        /// <summary>
        /// Метод завершающий работу и выгружающий сборки SelroLiaAPI.
        /// </summary>
        public static void Terminate()
        {
            // Does nothing if Initialize never succeeded or Terminate already ran.
            if (_folders == null)
            {
                return;
            }

            ExitSession();
            _folders = null;
        }
        #endregion

        #region Методы.

        /// <summary>
        /// Обработчик события, вызываемый в случае, когда не удается определить сборку.
        /// </summary>
        /// <param name="sender">Объект, являющийся источником события.</param>
        /// <param name="args">Параметры события.</param>
        private static Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Before initialization or after Terminate, returning null lets the runtime report the
            // load failure as usual.
            if (_folders == null || !_folders.Any())
                return null;
            try
            {
                var assemblyName = args.Name;
                // Keeps only the simple name from the full display name. For example, "SelroLiaAPI,
                // Version=..." becomes "SelroLiaAPI.dll".
                var index = assemblyName.IndexOf(",");
                if (index > 0)
                    assemblyName = assemblyName.Substring(0, index);
                // Names without a .dll or .exe extension get .dll appended, so an executable is
                // found only when it is requested with its extension.
                if (!(assemblyName.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase)
                    || assemblyName.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase)))
                {
                    assemblyName += ".dll";
                }

                foreach (string folder in _folders)
                {
                    string path = Path.Combine(folder, assemblyName);
                    if (File.Exists(path))
                    {
                        // Changes the process-wide current directory to the folder where the match
                        // was found, then loads the file from that exact path.
                        Directory.SetCurrentDirectory(folder);
                        return Assembly.LoadFile(path);
                    }
                }

                // No folder holds the file; any exception while probing or loading also yields
                // null instead of propagating.
                return null;
            }
            catch
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Pairs the full path of a found kernel library with whether its folder also holds the 3D
        /// library.
        /// </summary>
        private class CadPathInfo
        {
            public string Path { get; set; }

            public bool Has3DLib { get; set; }
        }
    }
}
