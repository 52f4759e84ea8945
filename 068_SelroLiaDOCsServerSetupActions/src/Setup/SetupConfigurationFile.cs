using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.ServerSetup.Configuration;

namespace SelroLia.DOCs.ServerSetup.Actions.Setup
{
	/// <summary>
	/// The setup settings file: XML when its name ends in ".xml", binary otherwise. Passwords are
	/// written encrypted (unless the context forbids it) and held decrypted in memory.
	/// </summary>
	public static class SetupConfigurationFile
	{
		/// <summary>
		/// Reads the settings file; null when it is missing or cannot be read. An empty
		/// configuration-file path in the settings takes serverSetupConfigurationFilePath, and from
		/// the setup console, when that is empty too, the installed ServerSetup.conf.
		/// </summary>
		public static SetupConfiguration LoadFromFile(string fileName, string serverSetupConfigurationFilePath, bool callFromConsoleSetup)
		{
			var log = ActionsLogger.NLog;

			log.Info(Environment.NewLine);
			log.Info($@"Загрузка настроек:");
			log.Info($@" Файл настроек:                   '{GetFullFileName(fileName)}'");
			log.Info($@" Файл конфигураций:               '{GetFullFileName(serverSetupConfigurationFilePath)}'");

			try
			{
				if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
				{
					return null;
				}

				SetupConfiguration configuration = IsBinary(fileName)
					? OpenBinary(fileName)
					: XmlSerializerHelper.OpenXml<SetupConfiguration>(fileName);

				if (string.IsNullOrEmpty(configuration.Context.ConfigurationFilePath))
				{
					configuration.Context.ConfigurationFilePath = !string.IsNullOrEmpty(serverSetupConfigurationFilePath) || !callFromConsoleSetup
						? serverSetupConfigurationFilePath
						: DatabaseSetup.ConfigurationFilePath;
				}

				configuration.ConfigurationFile = LoadConfigurationFile(configuration.Context.ConfigurationFilePath);
				configuration.Context.SetupConfigurationFileName = fileName;

				// The constructor's default storage comes before the ones read from the file.
				if (configuration.FileServerConfig.Storages.Count > 1)
				{
					configuration.FileServerConfig.Storages.RemoveAt(0);
				}

				try
				{
					log.Info($@" Пароли зашифрованы:              {configuration.Context.PasswordsEncrypted.AsReadable()}");

					if (configuration.Context.PasswordsEncrypted)
					{
						string databasePassword = Decrypt(configuration.Database.Password);
						string databaseUserPassword = Decrypt(configuration.Database.DatabasePassword);
						string appServerPassword = Decrypt(configuration.AppServerConfig.Password);
						string adminPassword = Decrypt(configuration.Context.AdminPassword);

						if (!string.IsNullOrEmpty(databasePassword) || !string.IsNullOrEmpty(databaseUserPassword) || !string.IsNullOrEmpty(appServerPassword) || !string.IsNullOrEmpty(adminPassword))
						{
							log.Info($@" * пароли успешно расшифрованы");

							configuration.Database.Password = databasePassword;
							configuration.Database.DatabasePassword = databaseUserPassword;
							configuration.AppServerConfig.Password = appServerPassword;
							configuration.Context.AdminPassword = adminPassword;
						}
					}
				}
				catch
				{
					log.Info($@" ! Ошибка дешифровки паролей");
				}

				configuration.Context.PasswordsEncrypted = false;

				if (configuration.AppServerConfig.Tasks.IsEmptyDays)
				{
					configuration.AppServerConfig.Tasks.SetDefaultDays();
				}

				if (configuration.FileReferenceStorages?.Count > 1)
				{
					configuration.FileReferenceStorages = configuration.FileReferenceStorages.Distinct().ToList();
				}

				return configuration;
			}
			catch (Exception exception)
			{
				log.Error(exception);
			}

			return null;
		}

		/// <summary>
		/// Writes the settings file with the passwords encrypted; in memory they stay readable.
		/// </summary>
		public static void Save(SetupConfiguration config, string fileName, bool asBinary)
		{
			var log = ActionsLogger.NLog;

			try
			{
				log.Info(Environment.NewLine);
				log.Info($@"Сохранение настроек:");
				log.Info($@" Файл настроек:                   '{GetFullFileName(fileName)}'");
				log.Info($@" Файл конфигураций:               '{GetFullFileName(config.Context.ConfigurationFilePath)}'");

				config.Context.SetupConfigurationFileName = fileName;

				if (!config.Context.PasswordsEncrypted && !config.Context.DisableEncryption)
				{
					config.Database.Password = Encrypt(config.Database.Password);
					config.Database.DatabasePassword = Encrypt(config.Database.DatabasePassword);
					config.AppServerConfig.Password = Encrypt(config.AppServerConfig.Password);
					config.Context.AdminPassword = Encrypt(config.Context.AdminPassword);

					config.Context.PasswordsEncrypted = true;
				}

				if (config.FileReferenceStorages?.Count > 1)
				{
					config.FileReferenceStorages = config.FileReferenceStorages.Distinct().ToList();
				}

				if (asBinary)
				{
					using (var stream = File.Create(fileName))
					{
						new BinaryFormatter().Serialize(stream, config);
					}
				}
				else
				{
					XmlSerializerHelper.SaveXml(fileName, config);
				}
			}
			finally
			{
				// Decrypted again, or the next setup run from this object would get unreadable
				// passwords.
				if (config.Context.PasswordsEncrypted)
				{
					config.Database.Password = Decrypt(config.Database.Password);
					config.Database.DatabasePassword = Decrypt(config.Database.DatabasePassword);
					config.AppServerConfig.Password = Decrypt(config.AppServerConfig.Password);
					config.Context.AdminPassword = Decrypt(config.Context.AdminPassword);

					config.Context.PasswordsEncrypted = false;
				}
			}
		}

		/// <summary>
		/// The setup description (ServerSetup.conf) at the path, tried next to this assembly when it
		/// is not found as given; an empty description when there is none.
		/// </summary>
		public static ConfigurationFile LoadConfigurationFile(string configurationFilePath)
		{
			if (string.IsNullOrEmpty(configurationFilePath))
			{
				return new ConfigurationFile();
			}

			var configurationFile = new FileInfo(configurationFilePath);

			if (!configurationFile.Exists)
			{
				var location = new FileInfo(Assembly.GetExecutingAssembly().Location);
				configurationFile = new FileInfo(Path.Combine(location.DirectoryName, configurationFilePath));
			}

			return configurationFile.Exists ? ConfigurationFile.Load(configurationFile.FullName) : new ConfigurationFile();
		}

		internal static string GetFullFileName(string fileName)
		{
			return string.IsNullOrEmpty(fileName) ? fileName : new FileInfo(fileName).FullName;
		}

		private static bool IsBinary(string fileName) => !fileName.ToLowerInvariant().TrimEnd().EndsWith(".xml");

		private static SetupConfiguration OpenBinary(string fileName)
		{
			using (var stream = File.OpenRead(fileName))
			{
				return (SetupConfiguration)new BinaryFormatter().Deserialize(stream);
			}
		}

		private static string Encrypt(string plainText)
		{
			return string.IsNullOrEmpty(plainText) ? plainText : AESHelper.Encrypt(plainText, GetKey());
		}

		private static string Decrypt(string encryptedString)
		{
			return AESHelper.Decrypt(encryptedString, GetKey());
		}

		/// <summary>
		/// The key: 15 rounds of SHA-256 over the key text, as Encryptor.GetPasswordHash makes it.
		/// </summary>
		private static string GetKey()
		{
			byte[] keyArray = Encoding.Unicode.GetBytes("<encryption-key>");
			using (var sha256 = SHA256.Create())
			{
				for (int i = 0; i < 15; i++)
				{
					keyArray = sha256.ComputeHash(keyArray);
				}
			}

			return Encoding.Unicode.GetString(keyArray);
		}
	}
}
