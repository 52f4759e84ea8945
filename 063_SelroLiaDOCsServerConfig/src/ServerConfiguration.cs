/*
 * Holds the application server service settings: database connection, ports, service start mode,
 * mail attachment handling, scheduled tasks, authorization, auto update and full-text search. The
 * constructor and Clear set the defaults. Load and Save open a platform-dependent IConfiguration
 * rooted at the Server registry key or at a local config file, and pass it to the LoaderExtensions
 * methods. The service and admin passwords are kept encrypted in internal byte arrays, which those
 * extension methods read and write as Base64, while the string properties decrypt and encrypt them
 * on access.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

using Microsoft.Win32;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Configuration;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.ServerConfig
{
	[Serializable]
	[DataContract]
	[XmlRoot("AppServerConfiguration")]
	[XmlType("AppServerConfiguration")]
	public class ServerConfiguration
	{
		private const string cryptoKey = "CRYPTO_KEY_PLACEHOLDER";

		/// <summary>
		/// Encrypted UTF-16 bytes of the service password, or null when it is empty;
		/// LoaderExtensions reads and writes this field directly.
		/// </summary>
		internal byte[] _password;
		/// <summary>
		/// Encrypted admin password bytes, handled the same way as _password.
		/// </summary>
		internal byte[] _adminPassword;

		[DataMember(Order = 20, EmitDefaultValue = false)]
		public virtual TasksConfig Tasks { get; set; } = new TasksConfig();

		public ServerConfiguration()
		{
			Clear();
		}

		public void Clear()
		{
			Platform = DatabaseServerType.SqlServer;
			StartMode = ServiceStartMode.Automatic;

			Port = 21321;
			HttpEnabled = false;
			HttpPort = 80;
			NetworkDiscovery = true;

			Server = "localhost";
			// The instance name is appended to the database name; with an empty instance name the
			// default is just "SelroLiaDOCs".
			Database = "SelroLiaDOCs" + InstanceName;
			QueryTimeout = 180;

			UseWindowsIdentity = true;
			Login = string.Empty;
			// Setting null through the property leaves _password null, because EncryptPassword
			// returns null for empty input.
			Password = null;
			AdminPassword = null;

			AuthorizationSettings = new ServiceAuthorizationSettings();
			AutoUpdate = new AutoUpdateConfig();

			UninstallServer = false;
			FullTextSearchingEnabled = false;

			FullTextSearchConnectionSettings = new FullTextSearchConnectionSettings();

			// Each Guid prints as 36 characters, so the seed is a new 108-character random string
			// on every Clear, including the one run by Load before the stored seed is read.
			TokenSeed = $"{Guid.NewGuid()}{Guid.NewGuid()}{Guid.NewGuid()}";

			SPN = string.Empty;
			LdapUrl = string.Empty;

			// Generated the same way as TokenSeed.
			SensitiveDataKey = $"{Guid.NewGuid()}{Guid.NewGuid()}{Guid.NewGuid()}";
		}

		#region Свойства, связанные с конфигурацией

		[XmlIgnore]
		internal static string RootKey
		{
			// Registry path of the server settings, placed under the product's LocalMachine key.
			get { return ProductConfiguration.LocalMachineRegistryKey + @"\Server"; }
		}

		internal static string ConfigFilePath
		{
			get
			{
				// File used by the platform-dependent configuration, inside the product's local
				// application data folder.
				return Path.Combine(PathHelper.GetProductAppDataFolder(PathHelper.AppDataFolderType.Local), "ApplicationServerService.config");
			}
		}
		#endregion // Свойства, связанные с конфигурацией

		#region Методы для загрузки, сохранения и др. операций

		public void Load()
		{
			// The configuration is opened with false here and with true in Save. It is disposed
			// once the extension Load has finished reading it.
			using (IConfiguration configuration = ConfigurationProvider.GetPlatformDependentConfiguration(RootKey, ConfigFilePath, false))
				this.Load(configuration);
		}

		public void LoadFrom(RegistryKey localMachineRegistryKey)
		{
			// Reads from the Server subkey of the given registry key instead of the default root;
			// Path.Combine joins the two parts with a backslash on Windows.
			using (IConfiguration configuration = ConfigurationProvider.FromRegistry(Path.Combine(localMachineRegistryKey.Name, @"Server"), false))
				this.Load(configuration);
		}

		public void Save()
		{
			using (IConfiguration configuration = ConfigurationProvider.GetPlatformDependentConfiguration(RootKey, ConfigFilePath, true))
				this.Save(configuration);
		}

		#region Приватные методы

		private static string DecryptPassword(byte[] password)
		{
			if (password == null)
				return string.Empty;

			try
			{
				// Uses the class constant key; bytes that do not decode as UTF-16 give an empty
				// string.
				using (ICryptoTransform cryptoTransform = RC2CryptoServiceProviderFactory.CreateDecryptor(cryptoKey))
					return Encoding.Unicode.GetString(cryptoTransform.TransformFinalBlock(password, 0, password.Length));
			}
			catch (DecoderFallbackException)
			{
				return string.Empty;
			}
		}

		private static byte[] EncryptPassword(string password)
		{
			// Empty input is stored as null, so the decrypt step later returns an empty string for
			// it.
			if (password == null || password.Length == 0)
				return null;

			using (ICryptoTransform cryptoTransform = RC2CryptoServiceProviderFactory.CreateEncryptor(cryptoKey))
			{
				byte[] bytes = Encoding.Unicode.GetBytes(password);
				return cryptoTransform.TransformFinalBlock(bytes, 0, bytes.Length);
			}
		}
		#endregion // Приватные методы

		#endregion // Методы для загрузки, сохранения и др. операций

		#region Свойства, которые не сохраняются в конфигурации

		[XmlIgnore]
		public static string InstanceName => ProductConfiguration.GetSetupInstanceName();

		[XmlIgnore]
		public static string ServiceName
		{
			get
			{
				// A named instance is appended in parentheses. For example, instance "B" turns the
				// name into the base name followed by " (B)".
				string serviceName = ProductConfiguration.GetApplicationServerServiceName();
				if (!string.IsNullOrEmpty(InstanceName))
					serviceName += $@" ({InstanceName})";

				return serviceName;
			}
		}
		#endregion // Свойства, которые не сохраняются в конфигурации

		#region Свойства, которые не сохраняются в конфигурации, но загружаются / сохраняются

		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("platform")]
		public virtual DatabaseServerType Platform { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("startMode")]
		public virtual ServiceStartMode StartMode { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("port")]
		public virtual int Port { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute("http")]
		public virtual bool HttpEnabled { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute("httpPort")]
		public virtual int HttpPort { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute("discovery")]
		public virtual bool NetworkDiscovery { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlAttribute("server")]
		public virtual string Server { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlAttribute("database")]
		public virtual string Database { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		[XmlAttribute("databasePort")]
		public virtual int DatabasePort { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		[XmlAttribute("timeout")]
		public virtual int QueryTimeout { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		[XmlAttribute("useWindowsIdentity")]
		public virtual bool UseWindowsIdentity { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		[XmlAttribute("login")]
		public virtual string Login { get; set; }

		[DataMember(Order = 13, EmitDefaultValue = false)]
		[XmlAttribute("password")]
		public virtual string Password
		{
			// Serializers see the plain text through this property, while the object itself holds
			// only the encrypted bytes.
			get { return DecryptPassword(_password); }
			set { _password = EncryptPassword(value); }
		}

		[DataMember(Order = 14, EmitDefaultValue = false)]
		[XmlAttribute("saveMailFileAttachmentsOnDisk")]
		public virtual bool SaveMailFileAttachmentsOnDisk { get; set; }

		[DataMember(Order = 15, EmitDefaultValue = false)]
		[XmlAttribute("mailFileAttachmentsFolder")]
		public virtual string MailFileAttachmentsFolder { get; set; }

		[DataMember(Order = 16, EmitDefaultValue = false)]
		[XmlAttribute("clearOldMailAttachments")]
		public virtual bool ClearOldMailAttachments { get; set; }

		[DataMember(Order = 17, EmitDefaultValue = false)]
		[XmlAttribute("oldMailAttachmentsDate")]
		public virtual DateTime OldMailAttachmentsDate { get; set; }

		[DataMember(Order = 18, EmitDefaultValue = false)]
		public virtual ServiceAuthorizationSettings AuthorizationSettings { get; set; }

		[DataMember(Order = 19, EmitDefaultValue = false)]
		public virtual AutoUpdateConfig AutoUpdate { get; set; }

		[DataMember(Order = 21, EmitDefaultValue = false)]
		[XmlAttribute("install")]
		public virtual bool InstallServer { get; set; }

		[DataMember(Order = 22, EmitDefaultValue = false)]
		[XmlAttribute("start")]
		public virtual bool StartServer { get; set; }

		[DataMember(Order = 23, EmitDefaultValue = false)]
		[XmlAttribute("uninstall")]
		public virtual bool UninstallServer { get; set; }

		[DataMember(Order = 24, EmitDefaultValue = false)]
		[XmlAttribute("fullTextSearchingEnabled")]
		public virtual bool FullTextSearchingEnabled { get; set; }

		[DataMember(Order = 25, EmitDefaultValue = false)]
		public virtual FullTextSearchConnectionSettings FullTextSearchConnectionSettings { get; set; }

		[DataMember(Order = 26, EmitDefaultValue = false)]
		[XmlAttribute("adminPassword")]
		public virtual string AdminPassword
		{
			get { return DecryptPassword(_adminPassword); }
			set { _adminPassword = EncryptPassword(value); }
		}

		[DataMember(Order = 27, EmitDefaultValue = false)]
		[XmlAttribute("setAdminPassword")]
		public virtual bool SetAdminPassword { get; set; }

		[DataMember(Order = 28, EmitDefaultValue = false)]
		[XmlAttribute("tokenSeed")]
		public virtual string TokenSeed { get; set; }

		[DataMember(Order = 29, EmitDefaultValue = false)]
		[XmlAttribute("spn")]
		public virtual string SPN { get; set; }
		
		[DataMember(Order = 30, EmitDefaultValue = false)]
		[XmlAttribute("ldapUrl")]
		public virtual string LdapUrl { get; set; }

		[DataMember(Order = 31, EmitDefaultValue = false)]
		[XmlAttribute("sensitiveDataKey")]
		public virtual string SensitiveDataKey { get; set; }

		#endregion // Свойства, которые не сохраняются в конфигурации, но загружаются / сохраняются
	}
}
