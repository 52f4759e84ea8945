/*
 * Creates, loads and saves the converter's DbcSettings. Create returns defaults, and
 * CreateTemplate fills them with placeholder connection values for writing a new configuration
 * file. Load picks the binary or XML reader from the file extension. It then normalises the
 * result: it clears credentials when Windows identity is used, bounds the degree of parallelism,
 * decrypts stored passwords, fills DDX defaults and loads the DDX cache. Save writes either
 * format; because Load chooses the reader only by extension, binary files should not be given an
 * .xml name.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Autofac;

using DdxTablesInfoReader.Commons.Structure;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Server.Common;

namespace DocsDbConverter
{
	static class DbcSettingsFactory
	{
		/// <summary>
		/// Получить пустой объект DbcSettings
		/// </summary>
		public static DbcSettings Create()
		{
			return new DbcSettings();
		}

		/// <summary>
		/// Получить шаблон конфигурации базы данных
		/// </summary>
		public static DbcSettings CreateTemplate()
		{
			// The placeholders are meant to be edited by hand. The source defaults to SQL Server
			// on port 1433 and the destination to PostgreSQL on port 5432.
			DbcSettings result = Create();
			result.Name = "[Configuration name]";
			result.SourceDatabase.DatabaseFolder = "[Database folder]";
			result.SourceDatabase.DatabaseName = "[DatabaseName]";
			result.SourceDatabase.DatabasePassword = "[databasePassword]";
			result.SourceDatabase.Password = "[password]";
			result.SourceDatabase.Platform = DatabaseServerType.SqlServer;
			result.SourceDatabase.Port = 1433;
			result.SourceDatabase.Server = "[Server]";
			result.SourceDatabase.ServerHomePath = "[Server home path]";
			result.SourceDatabase.User = "[User]";
			result.SourceDatabase.UseWindowsIdentity = false;

			result.DestinationDatabase.DatabaseFolder = "[Dest database folder]";
			result.DestinationDatabase.DatabaseName = "[Dest databaseName]";
			result.DestinationDatabase.DatabasePassword = "[Dest databasePassword]";
			result.DestinationDatabase.Password = "[Dest password]";
			result.DestinationDatabase.Platform = DatabaseServerType.PostgreSql;
			result.DestinationDatabase.Port = 5432;
			result.DestinationDatabase.Server = "[Dest server]";
			result.DestinationDatabase.ServerHomePath = "[Dest server home path]";
			result.DestinationDatabase.User = "[Dest user]";
			result.DestinationDatabase.UseWindowsIdentity = false;
			result.AllowCtrlCAppBreaking = true;
			result.AllowVersionMismatch = true;
			result.MaxDegreeOfParallelism = -1;
			// These DDX values match the defaults that Load applies when they are missing.
			result.DdxCacheFilesMask = "*.cache.bin";
			result.DdxInfoFolders = new List<string> { "DdxTablesInfo" };
			return result;
		}

		public static DbcSettings Load(string fileName)
		{
			// Trailing whitespace is trimmed and case is ignored, so "conf.XML " is read as XML
			// and any other extension is read as binary.
			bool loadAsBinary = !fileName.TrimEnd().EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase);
			try
			{
				if (File.Exists(fileName))
				{
					DbcSettings settings = loadAsBinary
						? BinarySerializerHelper.OpenBinary<DbcSettings>(fileName, null)
						: XmlHelper.DeserializeFromFile<DbcSettings>(fileName);

					// With Windows identity, any user name and password stored in the file are
					// discarded rather than passed on.
					if (settings.SourceDatabase.UseWindowsIdentity)
					{
						settings.SourceDatabase.User = null;
						settings.SourceDatabase.Password = null;
					}

					if (settings.DestinationDatabase.UseWindowsIdentity)
					{
						settings.DestinationDatabase.User = null;
						settings.DestinationDatabase.Password = null;
					}

					/// Если не указали, сколько процессоров мы выделим для работы, задействуем N - 1
					if (settings.MaxDegreeOfParallelism <= 0)
					{
						// Zero or negative means "not set". For example, 8 cores give 7 and a
						// single core gives 1.
						settings.MaxDegreeOfParallelism = Environment.ProcessorCount > 1
							? Environment.ProcessorCount - 1
							: 1;
					}

					// This check runs after the defaulting above, so a 64-core machine with -1
					// first gets 63 and is then reduced to 4.
					if (settings.MaxDegreeOfParallelism > 50)
					{
						settings.MaxDegreeOfParallelism = 4;
					}

					string decryptedPassword;
					bool shouldRencrypt;

					/// Source database
					decryptedPassword = AesPassManager.DecryptPassword(settings.SourceDatabase.Password, false, out shouldRencrypt);
					// The password is replaced only when decryption yields a non-empty string;
					// otherwise the value from the file is kept unchanged.
					if (!string.IsNullOrEmpty(decryptedPassword))
					{
						settings.SourceDatabase.Password = decryptedPassword;
					}

					decryptedPassword = AesPassManager.DecryptPassword(settings.SourceDatabase.DatabasePassword, false, out shouldRencrypt);
					if (!string.IsNullOrEmpty(decryptedPassword))
					{
						settings.SourceDatabase.DatabasePassword = decryptedPassword;
					}

					/// Destination database
					decryptedPassword = AesPassManager.DecryptPassword(settings.DestinationDatabase.Password, false, out shouldRencrypt);
					if (!string.IsNullOrEmpty(decryptedPassword))
					{
						settings.DestinationDatabase.Password = decryptedPassword;
					}

					decryptedPassword = AesPassManager.DecryptPassword(settings.DestinationDatabase.DatabasePassword, false, out shouldRencrypt);
					if (!string.IsNullOrEmpty(decryptedPassword))
					{
						settings.DestinationDatabase.DatabasePassword = decryptedPassword;
					}

					/// Logging settings
					if (settings.LoggingSettings?.ImpersonationSettings != null)
					{
						// The null-conditional check above lets configurations without logging or
						// impersonation settings skip this step.
						decryptedPassword = AesPassManager.DecryptPassword(settings.LoggingSettings.ImpersonationSettings.Password, false, out shouldRencrypt);
						if (!string.IsNullOrEmpty(decryptedPassword))
						{
							settings.LoggingSettings.ImpersonationSettings.Password = decryptedPassword;
						}
					}

					/// Пути к БД
					settings.SourceDatabase.DatabaseFolder = PathHelper.PathRemoveBackslash(settings.SourceDatabase.DatabaseFolder);
					settings.DestinationDatabase.DatabaseFolder = PathHelper.PathRemoveBackslash(settings.DestinationDatabase.DatabaseFolder);

					/// DDX
					settings.DdxInfoFolders = settings.DdxInfoFolders ?? new List<string>(1);
					/// Если не указали маску, задействуем маску по умолчанию
					if (string.IsNullOrEmpty(settings.DdxCacheFilesMask))
					{
						settings.DdxCacheFilesMask = "*.cache.bin";
					}

					/// Загружаем DDX-кэши
					settings.DdxTablesInfoCache = DdxTablesInfoLoadManager.LoadDdxTablesInfo(
						settings.DdxTablesInfoCache,
						settings.DdxInfoFolders,
						settings.DdxCacheFilesMask);

					// The returned settings carry decrypted passwords and the DDX cache built from
					// the configured folders and mask.
					return settings;
				}
			}
			catch (Exception exception)
			{
				string message = ExceptionHelper.ToStringCustom(exception);
				// Logging is attempted only if the DI container and a logger can be resolved. The
				// rethrow keeps the original stack trace.
				DI.Container?.Resolve<NLog.ILogger>()?.Error(exception, message);
				throw;
			}

			// This is reached only when the file does not exist, and it yields default settings.
			return Create();
		}

		/// <summary>
		/// Сохранить параметры конфигурации в сериализованный формат
		/// </summary>
		/// <param name="settings">Параметры конфигурации</param>
		/// <param name="fileName">Имя файла</param>
		/// <param name="asBinary">Сохранить как бинарный файл (в противном случае - .xml) </param>
		public static void Save(this DbcSettings settings, string fileName, bool asBinary = false)
		{
			if (asBinary)
			{
				BinarySerializerHelper.SaveBinary(fileName, settings, null);
			}
			else
			{
				XmlHelper.Serialize(fileName, settings);
			}
		}
	}
}
