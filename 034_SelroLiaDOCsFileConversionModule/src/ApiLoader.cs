/*
 * Locates an installed CAD kernel through the registry, points assembly resolution at its folder
 * and opens an API session. Initialize picks the kernel by an explicit version range, else by a
 * given registry key, else by the highest installed version. It then records the kernel's folder
 * in _folders, which AssemblyResolve searches for every assembly the runtime cannot find itself.
 * The resolver is attached before the session starts and detached, with _folders cleared, when
 * startup fails or Terminate runs. _initialized makes repeated Initialize calls do nothing until
 * Terminate.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCadBase
{
	internal static class ApiLoader
	{
		/// <summary>
		/// Registry value holding the installation folder; GetCadPathInfo reads it from each
		/// candidate key.
		/// </summary>
		private const string SetupPathKey = "SetupHelpPath";
		private const string TFKernelFileName = "TFKernel.dll";
		private const string SelroLiaKernelFileName = "SelroLiaKernel.dll";
		private const string TF3DObjectsFileName = "TF3Dobjects.dll";
		private const string SelroLiaFileName = "SelroLia.exe";
		private const string Viewer = "T-FLEX Viewer";

		/// <summary>
		/// Folders searched by AssemblyResolve; Initialize adds one entry, and both the failure
		/// cleanup and Terminate clear it.
		/// </summary>
		private static readonly List<string> _folders = new List<string>();

		private static bool _initialized;

		/// <summary>
		/// Full path of the executable in the chosen installation folder, set by Initialize before
		/// the session starts; the failure cleanup leaves it set.
		/// </summary>
		public static string ProgramFilePath
		{
			get;
			private set;
		}

		public static void Initialize(string registryKeyName, string cadRegistryKeyName, CadVersionRange cadVersionRange)
		{
			// A second call returns at once and ignores its arguments; Terminate must run first to
			// pick another installation.
			if (_initialized)
				return;

			FileVersionInfo cadFileVersionInfo = null;
			if (cadVersionRange != null && !cadVersionRange.IsEmpty)
				cadFileVersionInfo = GetCadFromRangeVersion(cadVersionRange.From, cadVersionRange.To);
			else if (!string.IsNullOrEmpty(cadRegistryKeyName))
				cadFileVersionInfo = GetCadVersion(cadRegistryKeyName);
			// Reached when the range matched nothing or the named key had no kernel; e.g. a range
			// of 20 to 21 with only 19 installed still loads 19 here.
			if (cadFileVersionInfo == null)
				cadFileVersionInfo = GetCadLatestVersion();
			if (cadFileVersionInfo == null)
				throw new FileNotFoundException(SelroLia.DOCs.Resources.Strings.Messages.SelroLiaCADNotInstalled);

			string installationFolder = Path.GetDirectoryName(cadFileVersionInfo.FileName);
			_folders.Add(installationFolder);
			ProgramFilePath = Path.Combine(installationFolder, SelroLiaFileName);
			_initialized = true;

			// Subscribed before InitSession so that any assembly the session needs and the runtime
			// cannot locate is looked up in _folders.
			AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolve;

			bool started = false;
			try
			{
				started = InitializeSelroLiaCADAPI(registryKeyName);
			}
			finally
			{
				// Runs both when InitSession returns false and when it throws, undoing the
				// resolver, folder list and flag so a later Initialize can retry; a thrown
				// exception then propagates, while a false result becomes the exception below.
				if (!started)
				{
					AppDomain.CurrentDomain.AssemblyResolve -= AssemblyResolve;
					_folders.Clear();
					_initialized = false;
				}
			}
			if (!started)
				throw new InvalidOperationException("Failed initialize SelroLiaCAD API");
		}

		private static FileVersionInfo GetCadVersion(string cadRegistryKeyName)
		{
			RegistryView registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
			// A 32-bit process on a 64-bit system has Wow6432Node added explicitly, so it reads
			// the 32-bit branch through the 64-bit view; otherwise the key sits directly under
			// SOFTWARE.
			string key = string.Format(@"SOFTWARE\{0}{1}", (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess) ? @"Wow6432Node\" : string.Empty, cadRegistryKeyName);
			using (RegistryKey baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
			using (RegistryKey registryKey = baseRegistryKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
			{
				if (registryKey == null)
					return null;
				var cadPathInfo = GetCadPathInfo(registryKey);
				if (cadPathInfo == null)
					return null;
				return FileVersionInfo.GetVersionInfo(cadPathInfo.Path);
			}
		}

		private static CadPathInfo GetCadPathInfo(RegistryKey registryKey)
		{
			string cadInstallationFolder = registryKey.GetValue(SetupPathKey, string.Empty) as string;
			if (string.IsNullOrEmpty(cadInstallationFolder))
				return null;

			// SelroLiaKernel.dll is preferred, and TFKernel.dll is the fallback name.
			var fileInfo = new FileInfo(Path.Combine(cadInstallationFolder, SelroLiaKernelFileName));
			if (!fileInfo.Exists)
				fileInfo = new FileInfo(Path.Combine(cadInstallationFolder, TFKernelFileName));
			if (!fileInfo.Exists)
				return null;

			var result = new CadPathInfo { Path = fileInfo.FullName };
			// Has3DLib marks folders that also contain the 3D objects library;
			// FindKernelInRegistryKey prefers such entries.
			fileInfo = new FileInfo(Path.Combine(cadInstallationFolder, TF3DObjectsFileName));
			if (fileInfo.Exists)
				result.Has3DLib = true;
			return result;
		}

		private static FileVersionInfo GetCadLatestVersion()
		{
			var allVersions = GetAllInstalledCadVersions();
			return GetMaxVersion(allVersions);
		}

		private static FileVersionInfo GetCadFromRangeVersion(string from, string to)
		{
			var allVersions = GetAllInstalledCadVersions();
			if (allVersions.Length == 0)
				return null;

			// A bound stays null when its string is empty, leaving that side of the range open.
			Version fromVersion = null;
			Version toVersion = null;
			if (!string.IsNullOrEmpty(from))
			{
				if (!IsValidVersion(from))
					throw new ArgumentException("Некорректное значение версии 'от': " + from);
				fromVersion = ParseVersion(from);
			}
			if (!string.IsNullOrEmpty(to))
			{
				if (!IsValidVersion(to))
					throw new ArgumentException("Некорректное значение версии 'до': " + to);
				// Passing isUpperBound makes an abbreviated upper bound include every build under
				// it.
				toVersion = ParseVersion(to, isUpperBound: true);
			}

			if (fromVersion != null && toVersion != null && fromVersion > toVersion)
				throw new ArgumentException("Версия 'от' (" + from + ") не может быть больше версии 'до' (" + to + ").");

			if (fromVersion != null)
				allVersions = allVersions.Where(v => new Version(v.ProductVersion) >= fromVersion).ToArray();
			if (allVersions.Length == 0)
				return null;

			if (toVersion != null)
				allVersions = allVersions.Where(v => new Version(v.ProductVersion) <= toVersion).ToArray();
			return GetMaxVersion(allVersions);
		}

		private static Version ParseVersion(string version, bool isUpperBound = false)
		{
			var versions = version.Split('.').Select(int.Parse).ToList();
			while (versions.Count < 4)
				versions.Add(isUpperBound ? int.MaxValue : 0);

			return new Version(versions[0], versions[1], versions[2], versions[3]);
		}

		private static bool IsValidVersion(string version)
		{
			string[] parts = version.Split('.');
			if (parts.Length == 0 || parts.Length > 4)
				return false;

			// Accepts one to four dot-separated non-negative integers; "1..2" fails because the
			// empty part does not parse, and "1.2.3.4.5" fails on count.
			return parts.All(part => int.TryParse(part, out int n) && n >= 0);
		}

		private static FileVersionInfo[] GetAllInstalledCadVersions()
		{
			RegistryView registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
			// Same view and Wow6432Node handling as GetCadVersion, but under a fixed key name
			// instead of one passed in.
			string key = string.Format(@"SOFTWARE\{0}{1}", (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess) ? @"Wow6432Node\" : string.Empty, "IxviVel");
			using (RegistryKey baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
			using (RegistryKey registryKey = baseRegistryKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
			{
				if (registryKey == null)
					return Array.Empty<FileVersionInfo>();

				var kernelFileNames = FindKernelInRegistryKeyInAllLanguage(registryKey);
				if (kernelFileNames == null)
					return null;

				// Each kernel path becomes a FileVersionInfo, whose ProductVersion later drives
				// range filtering and the maximum choice.
				return kernelFileNames.Select(FileVersionInfo.GetVersionInfo).ToArray();
			}
		}

		private static FileVersionInfo GetMaxVersion(FileVersionInfo[] versions)
		{
			// With zero entries FirstOrDefault yields null, which callers treat as no match.
			if (versions.Length <= 1)
				return versions.FirstOrDefault();
			return versions.OrderByDescending(v => new Version(v.ProductVersion)).FirstOrDefault();
		}

		private static List<string> FindKernelInRegistryKeyInAllLanguage(RegistryKey registryKey)
		{
			// Prefixes are tried in order: the configured language, then "Eng", then an empty
			// prefix that matches every subkey; the first that yields any kernel wins.
			var result = FindKernelInRegistryKey(registryKey, ProductConfiguration.RegistryLanguageKeyName);
			if (result.Count == 0)
			{
				result = FindKernelInRegistryKey(registryKey, "Eng");
				if (result.Count == 0)
					result = FindKernelInRegistryKey(registryKey, string.Empty);
			}

			return result;
		}

		private static List<string> FindKernelInRegistryKey(RegistryKey registryKey, string language)
		{
			var pathList = new List<CadPathInfo>();

			if (registryKey == null)
				return new List<string>();

			// Candidates sit two levels deep: product subkeys, minus those starting with Viewer or
			// containing "ST", then language subkeys under each, whose SetupPathKey value is
			// checked.
			var productKeyNames = registryKey.GetSubKeyNames().Where(product => !product.StartsWith(Viewer) && !product.Contains("ST"));
			foreach (var productKeyName in productKeyNames)
			{
				using (var productKey = registryKey.OpenSubKey(productKeyName, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
				{
					if (productKey == null)
						continue;

					foreach (var subProductKeyName in productKey.GetSubKeyNames())
					{
						// The language match is a case-sensitive prefix test on the subkey name.
						if (string.IsNullOrEmpty(language) || subProductKeyName.StartsWith(language))
						{
							using (var cadKey = productKey.OpenSubKey(subProductKeyName, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
							{
								if (cadKey == null)
									continue;

								var cadPathInfo = GetCadPathInfo(cadKey);
								if (cadPathInfo != null)
									pathList.Add(cadPathInfo);
							}
						}
					}
				}
			}

			// Сначала пытаемся найти в списке путей до SelroLiaKernel.dll, в которых есть файл TF3DObjects.dll
			var checkedList = pathList.Any(info => info.Has3DLib) ? pathList.Where(info => info.Has3DLib) : pathList;
			// If no entry has the 3D library, all found kernels are returned, in registry
			// enumeration order.
			return checkedList.Select(info => info.Path).ToList();
		}

		private static bool InitializeSelroLiaCADAPI(string registryKeyName)
		{
			// A non-empty registryKeyName both sets EnableDOCs and selects the IntegratedWithDOCs
			// licence; otherwise the System licence is used.
			bool isDocs = !string.IsNullOrEmpty(registryKeyName);
			return SelroLia.Application.InitSession(new SelroLia.ApplicationSessionSetup
			{
				Enable3D = true,
				ReadOnly = false,
				PromptToSaveModifiedDocuments = false,
				EnableMacros = true,
				EnableDOCs = isDocs,
				DOCsRegistryKeyName = registryKeyName ?? string.Empty,
				ProtectionLicense = isDocs ? SelroLia.ApplicationSessionSetup.License.IntegratedWithDOCs : SelroLia.ApplicationSessionSetup.License.System
			});
		}

		/// <summary>
		/// Closes the session and undoes what Initialize set up, so Initialize can run again;
		/// ProgramFilePath keeps its last value.
		/// </summary>
		public static void Terminate()
		{
			SelroLia.Application.ExitSession();
			AppDomain.CurrentDomain.AssemblyResolve -= AssemblyResolve;

			_folders.Clear();
			_initialized = false;
		}

		private static Assembly AssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				string name = args.Name;
				// Strips the display name, so "SelroLiaAPI, Version=..., Culture=..." becomes
				// "SelroLiaAPI.dll".
				int index = name.IndexOf(",");
				if (index > 0)
					name = name.Substring(0, index);
				// Names already ending in .dll or .exe keep their extension, so an executable
				// assembly is looked up under its own file name.
				if (!name.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase) && !name.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase))
					name += ".dll";

				// Folders are searched in insertion order, and the first existing file wins.
				foreach (string folder in _folders)
				{
					string path = Path.Combine(folder, name);
					if (File.Exists(path))
					{
                        // The process current directory is switched to the folder before loading,
                        // and this change persists after resolution.
                        Directory.SetCurrentDirectory(folder);
                        return Assembly.LoadFile(path);
					}
				}

				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Pairs a kernel path with whether its folder also has the 3D objects library.
		/// </summary>
		private class CadPathInfo
		{
			public string Path { get; set; }
			public bool Has3DLib { get; set; }
		}
	}
}
