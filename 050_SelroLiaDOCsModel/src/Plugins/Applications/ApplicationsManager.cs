/*
 * Keeps the set of plugin applications known to a server connection and loads their assemblies.
 * LoadApplications rebuilds a Guid-keyed dictionary in layers: built-in system entries whose files
 * exist in the client directory, entries from a Plugins.xml file, applications stored on the
 * server, and, on Windows, entries read from the machine and user registry. It then hands each
 * selected entry to AssemblyLoader. Create, Save and Delete send common applications to the server
 * and local ones to the current user's registry, and keep the dictionary in step. Editing requires
 * the MacroDevelopment license, and registry work is skipped off Windows or without a client
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

using Microsoft.Win32;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.RPC.Client;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Plugins.Applications
{
	/// <summary>
	/// Holds no applications until LoadApplications runs. Each later load replaces the whole
	/// dictionary, so Applications only reflects the most recent load plus any saves since then.
	/// </summary>
	public class ApplicationsManager
	{
		public ApplicationsManager(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public ServerConnection Connection { get; }

		/// <summary>
		/// A live view over the dictionary's values, so it changes after a later load, save or
		/// delete.
		/// </summary>
		public ICollection<Application> Applications => _applications.Values;

		/// <summary>
		/// The license check runs before the type is examined, so an unlicensed caller gets
		/// InvalidOperationException even for an unsupported type. The new object is not added to
		/// Applications; that only happens in SaveApplication.
		/// </summary>
		public Application CreateNewApplication(ApplicationType type)
		{
			if (!Connection.HasLicense(LicenseFunction.MacroDevelopment))
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.NoLicenseToEditApplications);

			// A local application is built without the connection, while a common one gets it,
			// because common applications are persisted on the server.
			if (type == ApplicationType.Local)
				return new LocalApplication();

			if (type == ApplicationType.Common)
				return new CommonApplication(Connection);

			throw new ArgumentOutOfRangeException(nameof(type));
		}

		/// <summary>
		/// The system-application check runs before the license check, so a built-in entry is
		/// refused even for a licensed user.
		/// </summary>
		public void DeleteApplication(Application application)
		{
			if (application is SystemApplication)
				throw new ArgumentOutOfRangeException(SelroLia.DOCs.Resources.Strings.Messages.CannotRemoveSystemApplication);

			if (!Connection.HasLicense(LicenseFunction.MacroDevelopment))
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.NoLicenseToEditApplications);

			if (application is CommonApplication commonApp)
				Connection.Server.DeleteApplication(commonApp.ToServerSettings());

			// Registry cleanup runs for every type, including common applications, so any per-user
			// registry entry matching the name or file is also removed.
			RemoveLocalAppSettings(Connection, application);

			_applications.Remove(application.Guid);
		}

		/// <summary>
		/// Persists by Type rather than by runtime class. Any Type other than Local or Common
		/// returns without touching the dictionary.
		/// </summary>
		public void SaveApplication(Application application)
		{
			switch (application.Type)
			{
				case ApplicationType.Local:
					SaveLocalAppSettings(Connection, application);
					break;
				case ApplicationType.Common:
					// The cast throws InvalidCastException if an object reports Type Common but is
					// not a CommonApplication.
					Connection.Server.SaveApplication(((CommonApplication)application).ToServerSettings());
					break;
				default:
					return;
			}

			// The dictionary is updated even when SaveLocalAppSettings skipped the registry, for
			// example off Windows.
			_applications[application.Guid] = application;
		}

		public void LoadApplications(Action<Exception> exceptionCallback)
		{
			LoadApplications(exceptionCallback, null);
		}

		/// <summary>
		/// A null applicationGuids loads every known entry. Otherwise only the listed Guids are
		/// loaded, and Guids with no matching entry are ignored.
		/// </summary>
		public void LoadApplications(Action<Exception> exceptionCallback, IEnumerable<Guid> applicationGuids)
		{
			// ToDictionary throws on any Guid still repeated after Distinct, which relies on
			// Application's own equality. Several entries appear in more than one system array
			// with the same Guid.
			_applications = GetSystemApplications()
				.Distinct()
				.ToDictionary(o => o.Guid);

			// System entries win over legacy ones with the same Guid. A legacy entry whose file is
			// missing from the client directory is dropped.
			foreach (var legacyApp in GetLegacyApplications())
			{
				if (_applications.ContainsKey(legacyApp.Key))
					continue;

				if (!File.Exists(Path.Combine(SelroLia.DOCs.Common.Plugins.AssemblyLoader.CurrentAssemblyDirectory, legacyApp.AssemblyPath)))
					continue;

				_applications[legacyApp.Key] = new LocalApplication(legacyApp);
			}

			// Server-stored applications are added last among the non-registry sources and
			// overwrite any system or legacy entry with the same Guid.
			foreach (var storedApp in GetStoredApplications())
				_applications[storedApp.Guid] = storedApp;

			// Registry entries are only considered on Windows, and they never replace an entry
			// that already exists.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				foreach (var localData in GetLocalAppSettings(Connection))
				{
					// An entry with an empty Guid gets a fresh one on every load, so its key is
					// not stable between loads.
					if (localData.Key == Guid.Empty)
						localData.Key = Guid.NewGuid();
					else if (_applications.ContainsKey(localData.Key))
						continue;

					// Skipped when any known application has the same Name, or has an AssemblyPath
					// equal to this entry's Name. The second case covers registry subkeys named
					// after the assembly file.
					if (_applications.Values.FirstOrDefault(o => o.Name == localData.Name || o.AssemblyPath == localData.Name) is null)
					{
						// IsSystem compares only against the model list, by Guid or by file name.
						if (!IsSystem(localData))
							_applications[localData.Key] = new LocalApplication(localData);
					}
				}
			}

			// With a null callback, the first failure in LoadApplication is rethrown and stops the
			// remaining loads.
			if (applicationGuids == null)
			{
				foreach (var app in _applications.Values)
					LoadApplication(exceptionCallback, app);
			}
			else
			{
				foreach (Guid applicationGuid in applicationGuids)
				{
					if (_applications.TryGetValue(applicationGuid, out var app))
						LoadApplication(exceptionCallback, app);
				}
			}
		}

		/// <summary>
		/// Exceptions from the configuration check, the path check or AssemblyLoader are routed to
		/// the callback when one is given. Otherwise they propagate to the caller.
		/// </summary>
		private void LoadApplication(Action<Exception> exceptionCallback, Application app)
		{
			try
			{
				// A common application whose configuration filter rejects the current
				// configuration is skipped silently, with no exception.
				if (app is CommonApplication commonApp && commonApp.Configurations != null)
				{
					if (!CheckConfiguration(commonApp))
						return;
				}

				// Only rooted paths are checked for existence. Relative paths go straight to
				// AssemblyLoader, which resolves them itself. A blank path, such as a registry
				// entry without FileName, always throws here.
				if (string.IsNullOrWhiteSpace(app.AssemblyPath) || Path.IsPathRooted(app.AssemblyPath) && !File.Exists(app.AssemblyPath))
					throw new ApplicationFileNotFoundException(app);

				var assemblyLoader = new AssemblyLoader(app.AssemblyPath);
				assemblyLoader.LoadAssembly();
			}
			catch (Exception ex)
			{
				if (exceptionCallback != null)
					exceptionCallback(ex);
				else
					throw;
			}
		}

		/// <summary>
		/// Configurations is either an allow list or a deny list. With a list holding configuration
		/// A and the current configuration A, the allow mode returns true and any other mode
		/// returns false. With current configuration B, the results are reversed.
		/// </summary>
		private bool CheckConfiguration(CommonApplication app)
		{
			if (app.ConfigurationUseType == Configuration.ConfigurationUseType.AllowedOnlyForConfigurationList)
				return app.Configurations.Contains(Connection.CurrentConfiguration.Guid);
			else
				return !app.Configurations.Contains(Connection.CurrentConfiguration.Guid);
		}

		/// <summary>
		/// The server call runs immediately, but the Select is deferred, so each enumeration builds
		/// new CommonApplication objects.
		/// </summary>
		public IEnumerable<Application> GetStoredApplications()
		{
			var apps = Connection.Server.GetApplications();
			return apps.Select(appData => new CommonApplication(Connection, appData));
		}

		/// <summary>
		/// Returns registry entries only, without the system, legacy or server sources and without
		/// touching the dictionary. An empty result is returned when registry access is
		/// unavailable.
		/// </summary>
		public IEnumerable<Application> GetLocalApplications()
		{
			var localSettings = GetLocalAppSettings(Connection);
			if (!localSettings.Any())
				return Array.Empty<Application>();

			var apps = new List<Application>();

			// ReadRegistryEntries supplies a fresh Guid when the Key value is absent, so only
			// entries storing an empty Guid are filtered out by the first test.
			apps.AddRange(localSettings
				.Where(x => x.Key != Guid.Empty && !IsSystem(x))
				.Select(x => new LocalApplication(x)));

			return apps;
		}

		private const string _applicationsKey = "Applications";
		/// <summary>
		/// Keyed by application Guid and replaced wholesale on each LoadApplications call.
		/// </summary>
		private Dictionary<Guid, Application> _applications = new Dictionary<Guid, Application>();

		/// <summary>
		/// Resolved against the directory of the executing assembly, not
		/// AssemblyLoader.CurrentAssemblyDirectory.
		/// </summary>
		private static string LegacyPluginsFilePath => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Plugins.xml");

		/// <summary>
		/// A lazy iterator, so the file is opened on first enumeration and the reader is disposed
		/// when enumeration ends. Each Plugin element's subtree is deserialized on its own.
		/// </summary>
		private IEnumerable<LocalAppSettings> GetLegacyApplications()
		{
			if (!File.Exists(LegacyPluginsFilePath))
				yield break;

			using var reader = XmlReader.Create(LegacyPluginsFilePath);
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Plugin")
					yield return LocalAppSettings.Deserialize(reader.ReadSubtree());
			}
		}

		/// <summary>
		/// Machine-wide registry path read by GetLocalAppSettings; it is never written here.
		/// </summary>
		private static string LocalMachineAppKey => ProductConfiguration.LocalMachineRegistryKey + "\\" + _applicationsKey;

		/// <summary>
		/// Dereferences AsClientConfiguration without a null check, so callers must first pass
		/// IsRegistryInteractionAvailable.
		/// </summary>
		private static string GetCurrentUserAppKey(ServerConnection connection) => connection.CurrentConfiguration.AsClientConfiguration.RegistryKey + "\\" + _applicationsKey;

		/// <summary>
		/// Writes under the current user's configuration key, creating it and its Applications
		/// subkey when missing. The subkey is named after the application's Name.
		/// </summary>
		private static void SaveLocalAppSettings(ServerConnection connection, Application localApp)
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || !IsRegistryInteractionAvailable(connection))
				return;

			using var registryConfig = Registry.CurrentUser.CreateSubKey(connection.CurrentConfiguration.AsClientConfiguration.RegistryKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
			using var localAppsKey = registryConfig.OpenSubKey(_applicationsKey, RegistryKeyPermissionCheck.ReadWriteSubTree) ?? registryConfig.CreateSubKey(_applicationsKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

			// An existing subkey with the same name is overwritten in place, leaving any other
			// values in it untouched.
			if (localAppsKey.GetSubKeyNames().Any(o => o == localApp.Name))
			{
				using var appKey = localAppsKey.OpenSubKey(localApp.Name, RegistryKeyPermissionCheck.ReadWriteSubTree);
				WriteRegistryData(appKey, localApp);
				return;
			}
			
			// A subkey named after the assembly file is deleted before the Name-based subkey is
			// created, so the same application is not listed twice. The names are compared with an
			// exact ordinal match.
			if (localAppsKey.GetSubKeyNames().Any(o => o == localApp.AssemblyPath))
				localAppsKey.DeleteSubKeyTree(localApp.AssemblyPath);

			using var newKey = localAppsKey.CreateSubKey(localApp.Name);
			WriteRegistryData(newKey, localApp);
		}

		/// <summary>
		/// Mirrors SaveLocalAppSettings' naming. The Name-based subkey is preferred, and the
		/// assembly-file subkey is only removed when no Name match exists. Missing keys are ignored
		/// rather than raising an error.
		/// </summary>
		private static void RemoveLocalAppSettings(ServerConnection connection, Application application)
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || !IsRegistryInteractionAvailable(connection))
				return;

			using var registryConfig = Registry.CurrentUser.OpenSubKey(GetCurrentUserAppKey(connection), RegistryKeyPermissionCheck.ReadWriteSubTree);

			if (registryConfig == null)
				return;

			if (registryConfig.GetSubKeyNames().Any(o => o == application.Name))
			{
				registryConfig.DeleteSubKeyTree(application.Name, false);
				return;
			}

			if (registryConfig.GetSubKeyNames().Any(o => o == application.AssemblyPath))
				registryConfig.DeleteSubKeyTree(application.AssemblyPath, false);
		}

		/// <summary>
		/// The Guid is passed as an object and stored in its string form, which ReadGuid parses
		/// back.
		/// </summary>
		private static void WriteRegistryData(RegistryKey appKey, Application localApp)
		{
			var localSettings = localApp.ToLocalSettings();
			appKey.SetValue("Key", localSettings.Key);

			// Description and FileName are written only when the runtime type is exactly
			// LocalApplication, so derived types store just the Key.
			if (localApp.GetType() == typeof(LocalApplication))
			{
				appKey.SetValue("Description", localSettings.Description);
				appKey.SetValue("FileName", localSettings.AssemblyPath);
			}
		}

		/// <summary>
		/// Machine entries are enumerated before user entries. Because the first entry with a given
		/// name wins, a machine entry hides a user entry of the same name.
		/// </summary>
		private static IEnumerable<LocalAppSettings> GetLocalAppSettings(ServerConnection connection)
		{
			if (!IsRegistryInteractionAvailable(connection))
				return Array.Empty<LocalAppSettings>();

			var result = new List<LocalAppSettings>();
			foreach (var item in ReadRegistryEntries(Registry.LocalMachine.OpenSubKey(LocalMachineAppKey, false))
				.Union(ReadRegistryEntries(Registry.CurrentUser.OpenSubKey(GetCurrentUserAppKey(connection), false))))
			{
				// Treats an entry as a duplicate when its Name matches an earlier Name or an
				// earlier AssemblyPath. This is the same rule LoadApplications uses.
				if (!result.Any(o => o.Name == item.Name || o.AssemblyPath == item.Name))
					result.Add(item);
			}

			return result;
		}

		/// <summary>
		/// Both conditions are required: a Windows platform and a client-side configuration that
		/// supplies the registry key.
		/// </summary>
		private static bool IsRegistryInteractionAvailable(ServerConnection connection)
		{
			if (connection.CurrentConfiguration.AsClientConfiguration == null ||
				!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Accepts a null key, such as an OpenSubKey result for a path that does not exist, and
		/// yields nothing for it. Because it is an iterator, the key passed in is disposed only
		/// when enumeration finishes.
		/// </summary>
		private static IEnumerable<LocalAppSettings> ReadRegistryEntries(RegistryKey key)
		{
			if (key != null)
			{
				using (key)
				{
					foreach (var appName in key.GetSubKeyNames())
					{
						using (var pluginKey = key.OpenSubKey(appName, false))
						{
							// Missing FileName and Description become empty strings. A missing Key
							// becomes a new random Guid on every read.
							yield return new LocalAppSettings
							{
								AssemblyPath = (string)pluginKey.GetValue("FileName", string.Empty),
								Key = ReadGuid(pluginKey, "Key", Guid.NewGuid()),
								Description = (string)pluginKey.GetValue("Description", string.Empty),
								Name = appName
							};
						}
					}
				}
			}
		}

		/// <summary>
		/// Guid.Parse throws FormatException on a malformed stored value. Since this runs outside
		/// LoadApplication's try block, the error escapes LoadApplications even when a callback is
		/// given.
		/// </summary>
		private static Guid ReadGuid(RegistryKey key, string name, Guid defaultValue)
		{
			var value = key.GetValue(name);
			if (value != null)
			{
				return Guid.Parse(value.ToString());
			}
			else
			{
				return defaultValue;
			}
		}

		#region System Applications

		/// <summary>
		/// Built-in entries for the cross-platform client. File names are relative and are resolved
		/// against AssemblyLoader.CurrentAssemblyDirectory by GetSystemApp.
		/// </summary>
		private static readonly LocalAppSettings[] _systemApplicationsDataUniClient = new[]
		{
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.MBSE.Avalonia.dll",
				Name = "MBSE Avalonia",
				Key = Guid.Parse("20F1DBB0-7DF8-49F8-A14B-36BF73AA5279")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.MBSE.Infrastructure.dll",
				Name = "MBSE Infrastructure",
				Key = Guid.Parse("E3F3FD18-7ABC-4BBB-8A7C-525148631706")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.Kanban.Infrastructure.dll",
				Name = "Kanban Infrastructure",
				Key = Guid.Parse("C1E643BC-A423-45D9-A187-1534AD0F394D")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.Kanban.Avalonia.dll",
				Name = "Kanban Avalonia",
				Key = Guid.Parse("5421E75F-9341-433A-AE81-63EC22488129")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.CodeGenerator.Avalonia.dll",
				Name = "Code Generator Avalonia",
				Key = Guid.Parse("86DFC308-9bE1-4B20-8435-D650BAD971AE")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.CodeGenerator.Infrastructure.dll",
				Name = "Code Generator Infrastructure",
				Key = Guid.Parse("76DFC308-9bE1-4B20-8435-D650BAD971AE")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.BusinessProcedures.Avalonia.dll",
				Name = "BusinessProcedures Avalonia",
				Key = Guid.Parse("DD199DE2-29AB-477B-A850-C5A0D837933D")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.BusinessProcedures.Infrastructure.dll",
				Name = "BusinessProcedures Infrastructure",
				Key = Guid.Parse("DA1C1382-6E25-4CA6-866B-C0BBEF98C0FF")
			},
		};

		/// <summary>
		/// Built-in entries for the desktop client. Some entries share their Guid and file with
		/// entries in the cross-platform list, and one entry occurs twice.
		/// </summary>
		private static readonly LocalAppSettings[] _systemApplicationsDataUIClient = new[]
		{
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.UI.Client.Classifiers.dll",
				Name = Strings.ClassifiersAppName + " UI Client",
				Key = Guid.Parse("0F5E259E-2E79-46A6-8113-6A365A7799FC")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.UI.Client.Technology.dll",
				Name = Strings.TechnologyAppName + " UI Client",
				Key = Guid.Parse("BE9A147F-4DB4-4A62-9C70-4768AFB2FDC1")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.UI.Client.StructuredDocuments.dll",
				Name = Strings.StructuredDocumentsAppName + " UI Client",
				Key = Guid.Parse("423072A6-5BFE-40AE-8451-2505C6343FC5")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.MBSE.Infrastructure.dll",
				Name = "MBSE Infrastructure",
				Key = Guid.Parse("E3F3FD18-7ABC-4BBB-8A7C-525148631706")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.MBSE.Wpf.dll",
				Name = "MBSE Wpf",
				Key = Guid.Parse("BE9C5A20-8023-4845-B6F8-2166B0113A16")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.InteractiveLinks.Wpf.dll",
				Name = string.Concat(Strings.InteractiveLinks, " UI Client"),
				Key = Guid.Parse("2D26BC9A-8F44-4A88-AC2A-ABEAFC00BCDB")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.Kanban.Infrastructure.dll",
				Name = "Kanban Infrastructure",
				Key = Guid.Parse("C1E643BC-A423-45D9-A187-1534AD0F394D")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.Kanban.Wpf.dll",
				Name = "Kanban Wpf",
				Key = Guid.Parse("43F726B7-F22F-4C22-B6E3-A69F97D7506A")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.CodeGenerator.Infrastructure.dll",
				Name = "Code Generator Infrastructure",
				Key = Guid.Parse("76DFC308-9bE1-4B20-8435-D650BAD971AE")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.CodeGenerator.Wpf.dll",
				Name = "Code Generator Wpf",
				Key = Guid.Parse("BE961AF2-E927-4498-87A1-63C10878FF9E")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.NomenclatureVersions.Infrastructure.dll",
				Name = "Nomenclature versions Infrastructure",
				Key = Guid.Parse("343F64DD-3D10-4911-A9A3-35A29EDD8B2A")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.NomenclatureVersions.Wpf.dll",
				Name = "Nomenclature versions Wpf",
				Key = Guid.Parse("30A15A2B-D5F2-48A0-ACCE-027B91C0FE55")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.Reporting.Bom.Wpf.dll",
				Name = "Reporting Bom Wpf",
				Key = Guid.Parse("C6C2C742-4191-4312-A84C-9E115CD2766D")
			},
			new LocalAppSettings
			{
				AssemblyPath       = @"SelroLia.Reporting.Bom.Wpf.dll",
				Name               = "Reporting Bom Wpf",
				Key                = Guid.Parse("C6C2C742-4191-4312-A84C-9E115CD2766D")
			},
			new LocalAppSettings
			{
				AssemblyPath       = @"SelroLia.DOCs.LinkVisualizer.Infrastructure.dll",
				Name               = "Визуализатор связей Infrastructure",
				Key                = Guid.Parse("6F5F1D76-A615-4310-BD55-A2A074DF9AEE")
			},
			new LocalAppSettings
			{
				AssemblyPath       = @"SelroLia.DOCs.LinkVisualizer.Wpf.dll",
				Name               = "Визуализатор связей Wpf",
				Key                = Guid.Parse("34AC3AB9-00D2-4C09-8CAB-971AAC6A4C90")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.UI.Client.OptionsGrid.dll",
				Name = Strings.OptionsTableCaption,
				Key = Guid.Parse("390DE134-2092-46F3-966C-4C906E6B4746")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.BusinessProcedures.Infrastructure.dll",
				Name = "BusinessProcedures Infrastructure",
				Key = Guid.Parse("DA1C1382-6E25-4CA6-866B-C0BBEF98C0FF")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.BusinessProcedures.Wpf.dll",
				Name = "BusinessProcedures Wpf",
				Key = Guid.Parse("4DD1DC3D-61B7-421D-B234-7F7BF2A42CEB")
			},
		};

		/// <summary>
		/// Built-in user-interface entries.
		/// </summary>
		private static readonly LocalAppSettings[] _systemApplicationsDataUI = new LocalAppSettings[]
		{
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.FilePreview.dll",
				Name         = Strings.FilePreveiwAppName,
				Key          = Guid.Parse("F318EBF6-0213-48ac-9412-ED4A99CF15E2")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.UI.Mail.dll",
				Name         = Strings.MailAppName,
				Key          = Guid.Parse("23A93BEF-4322-4dae-BF9D-33BF35A88729")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.UI.Nomenclature.dll",
				Name         = Strings.NomenclatureAppName,
				Key          = Guid.Parse("73C87257-535D-43e7-BC86-A2CFF0E599BF")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.Projects.dll",
				Name         = Strings.ProjectsAppName,
				Key          = Guid.Parse("27C57DC6-AE28-4b3a-B32F-7515D69DBA37")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.UI.DiagramDesigner.dll",
				Name         = Strings.DiagramDesignerAppName,
				Key          = Guid.Parse("9A653623-3330-4CDF-B1E1-CEC83B9E804E")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.Technology.dll",
				Name         = Strings.TechnologyAppName,
				Key          = Guid.Parse("765C2252-09F3-48ef-A27B-2A8795B425E1")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.UI.Office.dll",
				Name         = Strings.OfficeAppName,
				Key          = Guid.Parse("a824a7e6-fbc2-4ad1-9e8d-f9babd2f74d2")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.UI.Classifiers.dll",
				Name         = Strings.ClassifiersAppName + " UI",
				Key          = Guid.Parse("4F817CC3-1AD2-4352-94A4-3933AF77A613")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.Scheduling.dll",
				Name         = Strings.SchedulingAppName,
				Key          = Guid.Parse("334829c4-bbdc-46bf-a94b-9e6e9dccb2c7")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.UI.Processes.dll",
				Name         = Strings.ProcessesUIAppName,
				Key          = Guid.Parse("CE07F6DC-89A2-4F51-A2CF-D2104AEDF7C6")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.KnowledgeBase.dll",
				Name         = Strings.KnowledgeBaseAppName,
				Key          = Guid.Parse("c6ea4304-3c41-48aa-8e89-bbe5db3c1305")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.UI.ProjectManagement.dll",
				Name         = Strings.ProjectManagementInterfaceAppName,
				Key          = Guid.Parse("1F2A51DE-AABA-414F-9032-52EFD34E6177")
			},
		};

		/// <summary>
		/// Built-in model entries. This is the only list IsSystem checks against.
		/// </summary>
		private static readonly LocalAppSettings[] _systemApplicationsData = new LocalAppSettings[]
		{
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.Model.Processes.dll",
				Name         = Strings.ProcessesModelAppName,
				Key          = Guid.Parse("ddea7b3e-ffd9-401e-9eec-28fa574f56b4")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.Model.Technology.dll",
				Name         = Strings.TechnologyModelAppName,
				Key          = Guid.Parse("EBF54D04-F8BD-4FC1-8CC8-DE46965A44C0")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.SynchronizerReference.dll",
				Name = Strings.DataExchangeAppName,
				Key = Guid.Parse("a2572088-cdec-481f-9c2f-ccde12e8268c")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.ProjectManagement.dll",
				Name = Strings.ProjectManagementAppName,
				Key = Guid.Parse("BBCF03F3-2EF1-4CB8-8F5E-A2490AE715C8")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.Model.Office.dll",
				Name         = Strings.OfficeAppName,
				Key          = Guid.Parse("ccb4a0f1-2155-494e-aefc-a005c3fffdfa")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.Classifiers.dll",
				Name         = Strings.ClassifiersAppName,
				Key          = Guid.Parse("2be8333c-d932-4d09-bc11-a69c73677957")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.Model.Schemes.dll",
				Name         = Strings.SchemesAppName,
				Key          = Guid.Parse("1B0ED172-05D2-4F49-8A57-E4DC215DF2BE")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.Model.Libraries.dll",
				Name         = Strings.Library,
				Key          = Guid.Parse("A8F4B29A-1BC5-4D3E-9766-3959CE8EFDFD")
			},
			new LocalAppSettings
			{
				AssemblyPath = @"SelroLia.DOCs.InteractiveLinks.Model.dll",
				Name         = Strings.InteractiveLinks,
				Key          = Guid.Parse("01FDA5A2-70A7-4C91-AF02-CD4E068D1CEB")
			},
			new LocalAppSettings
			{
				AssemblyPath       = @"SelroLia.DOCs.Kanban.Model.dll",
				Name               = "Kanban Model",
				Key                = Guid.Parse("2A4CF608-4DCB-43DD-BC86-E6EEE0CEC124")
			},
			new LocalAppSettings
			{
				AssemblyPath       = @"SelroLia.DOCs.LinkVisualizer.Model.dll",
				Name               = "Визуализатор связей Model",
				Key                = Guid.Parse("423C1D96-C53B-44B3-A820-82238DF3220B")
			}
		};

		/// <summary>
		/// Concatenates models, UIs, UI client and uni client lists in that order, lazily. The file
		/// checks therefore run at enumeration time.
		/// </summary>
		public static IEnumerable<Application> GetSystemApplications()
		{
			foreach (var item in GetSystemApplicationsModels())
				yield return item;

			foreach (var item in GetSystemApplicationsUIs())
				yield return item;

			foreach (var item in GetSystemApplicationsUIClient())
				yield return item;

			foreach (var item in GetSystemApplicationsUniClient())
				yield return item;
		}

		public static IEnumerable<Application> GetSystemApplicationsModels()
		{
			return GetSystemApp(_systemApplicationsData);
		}

		public static IEnumerable<Application> GetSystemApplicationsUIs()
		{
			return GetSystemApp(_systemApplicationsDataUI);
		}

		public static IEnumerable<Application> GetSystemApplicationsUIClient()
		{
			return GetSystemApp(_systemApplicationsDataUIClient);
		}

		public static IEnumerable<Application> GetSystemApplicationsUniClient()
		{
			return GetSystemApp(_systemApplicationsDataUniClient);
		}

		/// <summary>
		/// Keeps only entries whose assembly file exists in the client directory and wraps each in
		/// a SystemApplication. DeleteApplication uses that type to refuse deletion.
		/// </summary>
		private static IEnumerable<Application> GetSystemApp(LocalAppSettings[] systemApplicationsData)
		{
			return systemApplicationsData
				.Where(a => File.Exists(Path.Combine(SelroLia.DOCs.Common.Plugins.AssemblyLoader.CurrentAssemblyDirectory, a.AssemblyPath)))
				.Select(a => new SystemApplication(a));
		}

		/// <summary>
		/// Matches either the same Guid or the same file name, so a renamed entry pointing at a
		/// built-in model assembly still counts as system.
		/// </summary>
		private bool IsSystem(LocalAppSettings app) => _systemApplicationsData.Any(sysApp => sysApp.Key == app.Key || sysApp.AssemblyPath == app.AssemblyPath);

		#endregion
	}
}
