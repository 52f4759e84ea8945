/*
 * Holds the file conversion service settings (server, user, password, authorization settings and
 * start or install flags) and moves them to and from a configuration store that is either a
 * registry key or a config file. Load and LoadFrom open the store read-only and pass it to a
 * private Load. That Load resets the object, then reads each value with the cleared value as its
 * fallback. Save opens the store for writing and hands it to SaveCore. The authorization settings
 * object loads and saves itself in a child node named "ServiceAuthorization".
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Configuration;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.FileConversionServiceConfig
{
	[Serializable]
	[DataContract]
	[XmlRoot("FileConversionServiceConfiguration")]
	[XmlType("FileConversionServiceConfiguration")]
	public class FileConversionServiceConfiguration
	{
		/// <summary>
		/// ServerDocs, User and Password have no DataMember, so data contract serialization leaves
		/// them out. ServerDocs is stored under the key "Server", not under its property name.
		/// </summary>
		public string ServerDocs { get; set; } = string.Empty;

		public string User { get; set; } = string.Empty;

		public string Password { get; set; } = string.Empty;

		/// <summary>
		/// The Order values fix the sequence in which data contract serialization writes these
		/// members.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual ServiceAuthorizationSettings AuthorizationSettings { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("startMode")]
		public virtual ServiceStartMode StartMode { get; set; } = ServiceStartMode.Manual;

		public FileConversionServiceConfiguration()
		{
			// Inside the class this binds to the private instance Clear, so a new object only gets
			// fresh AuthorizationSettings; the strings keep their initializers.
			Clear();
		}

		[XmlIgnore]
		internal static string RootKey { get { return ProductConfiguration.LocalMachineRegistryKey + "\\FileConversionService"; } }

		[XmlIgnore]
		internal static string ConfigFilePath
		{
			get { return Path.Combine(PathHelper.GetProductAppDataFolder(PathHelper.AppDataFolderType.CommonApplicationData), "FileConversionService.config"); }
		}

		[XmlIgnore]
		public static string ServiceName
		{
			get
			{
				// With an instance name "Test", the result is the product's service name followed
				// by " (Test)"; with no instance name it is the product name alone.
				var name = ProductConfiguration.GetFileConversionServiceName();
				if (!string.IsNullOrEmpty(InstanceName))
				{
					name += " (" + InstanceName + ")";
				}

				return name;
			}
		}

		[XmlIgnore]
		public static string InstanceName { get { return ProductConfiguration.GetSetupInstanceName(); } }


		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute("install")]
		public virtual bool InstallServer { get; set; } = false;

		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlAttribute("start")]
		public virtual bool StartServer { get; set; } = false;

		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlAttribute("uninstall")]
		public virtual bool UninstallServer { get; set; } = false;

		private void Clear()
		{
			AuthorizationSettings = new ServiceAuthorizationSettings();
		}
	}

	public static class FileConversionServiceConfigurationExtension
	{
		public static void Load(this FileConversionServiceConfiguration fileConversionServiceConfig)
		{
			if (fileConversionServiceConfig is null)
			{
				throw new ArgumentNullException(nameof(fileConversionServiceConfig));
			}

			using (var settingsKey = ConfigurationProvider.GetPlatformDependentConfiguration(FileConversionServiceConfiguration.RootKey, FileConversionServiceConfiguration.ConfigFilePath, false))
			{
				fileConversionServiceConfig.Load(settingsKey);
			}
		}

		private static void Load(this FileConversionServiceConfiguration configuration, IConfiguration settingsKey)
		{
			// The private instance Clear is not accessible here, so this binds to the extension
			// Clear, which also empties the strings; a reload therefore never keeps values from an
			// earlier load.
			configuration.Clear();

			// With no store, the object stays cleared and no error is raised.
			if (settingsKey is null)
			{
				return;
			}

			// The second argument is returned when the key is absent, which after Clear means an
			// empty string.
			configuration.ServerDocs = settingsKey.GetValue("Server", configuration.ServerDocs);
			configuration.User = settingsKey.GetValue(nameof(configuration.User), configuration.User);
			configuration.Password = settingsKey.GetValue(nameof(configuration.Password), configuration.Password);

			var nodeAccess = settingsKey.GetNode("ServiceAuthorization");
			// AuthorizationSettings is never null at this point because Clear has just replaced
			// it.
			configuration.AuthorizationSettings.Load(nodeAccess);
		}

		public static void Save(this FileConversionServiceConfiguration configuration)
		{
			if (configuration is null)
			{
				throw new ArgumentNullException(nameof(configuration));
			}

			// Here true asks for a writable store; a null store throws, unlike Load, because
			// nothing could be saved.
			using (var settingsKey = ConfigurationProvider.GetPlatformDependentConfiguration(FileConversionServiceConfiguration.RootKey, FileConversionServiceConfiguration.ConfigFilePath, true))
			{
				if (settingsKey is null)
				{
					throw new InvalidOperationException($"{nameof(settingsKey)} is null");
				}

				configuration.SaveCore(settingsKey);
			}
		}

		private static void SaveCore(this FileConversionServiceConfiguration configuration, IConfiguration settingsKey)
		{
			// ServiceName is derived from the product and instance names, and Load does not read
			// it back.
			settingsKey.SetValue(nameof(FileConversionServiceConfiguration.ServiceName), FileConversionServiceConfiguration.ServiceName);
			settingsKey.SetValue("Server", configuration.ServerDocs);
			settingsKey.SetValue(nameof(configuration.User), configuration.User);
			settingsKey.SetValue(nameof(configuration.Password), configuration.Password);

			var nodeAccess = settingsKey.GetOrCreateNode("ServiceAuthorization");
			configuration.AuthorizationSettings.Save(nodeAccess);
		}

		public static void LoadFrom(this FileConversionServiceConfiguration fileServerConfig, RegistryKey localMachineRegistryKey)
		{
			if (fileServerConfig is null)
			{
				throw new ArgumentNullException(nameof(fileServerConfig));
			}

			// Path.Combine joins with the platform separator, so on Windows this gives "<key
			// name>\FileConversionService", the same child layout as RootKey under the given key.
			var rootKey = Path.Combine(localMachineRegistryKey.Name, "FileConversionService");
			using (var settingsKey = ConfigurationProvider.FromRegistry(rootKey, false))
			{
				fileServerConfig.Load(settingsKey);
			}
		}

		public static void Clear(this FileConversionServiceConfiguration configuration)
		{
			if (configuration is null)
			{
				throw new ArgumentNullException(nameof(configuration));
			}

			configuration.Password = string.Empty;
			configuration.User = string.Empty;
			configuration.ServerDocs = string.Empty;

			// This assigns a new object rather than resetting the old one, so other holders of the
			// previous settings object keep their values.
			configuration.AuthorizationSettings = new ServiceAuthorizationSettings();
		}
	}
}
