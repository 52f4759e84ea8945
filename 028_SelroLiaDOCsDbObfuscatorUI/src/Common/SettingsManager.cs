using System;
using System.Collections.Generic;
using System.IO;
using DevExpress.Mvvm.UI;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DbObfuscatorCore;
using SelroLia.DOCs.DbObfuscatorUI.Models;
using SelroLia.DOCs.DbObfuscatorUI.Properties;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
	/// <summary>
	/// Paths are held in static fields and computed on first use. The working directory read then
	/// is used for the life of the process.
	/// </summary>
	public class SettingsManager : ServiceBase, ISettingsManager
	{
		private static string _defaultInitialDirectory;
		private static string _settingsFilePath;
		private static string _defaultSqlServerObfuscatorsPath;

		/// <summary>
		/// Первоначальная директория программы.
		/// </summary>
		public string DefaultInitialDirectory => _defaultInitialDirectory ?? (_defaultInitialDirectory = Directory.GetCurrentDirectory());

		/// <summary>
		/// Путь к файлу настроек по умолчанию.
		/// </summary>
		public string SettingsFilePath => _settingsFilePath ?? (_settingsFilePath = Path.Combine(DefaultInitialDirectory, Properties.Resources.SettingsDefaultFileName + Properties.Resources.XmlFileExtension));

		/// <summary>
		/// Путь к файлу с обфускаторами Sql Server'а по умолчанию.
		/// </summary>
		public string DefaultSqlServerObfuscatorsPath => _defaultSqlServerObfuscatorsPath ?? (_defaultSqlServerObfuscatorsPath = GetDefaultSqlServerObfuscatorsPath());

		/// <summary>
		/// Загрузить настройки обфускации из файла настроек по умолчанию.
		/// </summary>
		public DdoSettings LoadDdoSettings()
		{
			// The default file, or the built-in defaults when it is absent, always has UseExcluded
			// forced on. A file chosen by the user is returned as loaded.
			var ddoSettings = File.Exists(SettingsFilePath) ? DdoSettingManager.Load(SettingsFilePath) : GetDefaultDdoSettings();
			ddoSettings.UseExcluded = true;
			return ddoSettings;
		}

		/// <summary>
		/// Загрузить настройки обфускации из файла.
		/// </summary>
		/// <param name="filePath">Путь к файлу настроек.</param>
		public DdoSettings LoadDdoSettings(string filePath)
		{
			var ddoSettings = DdoSettingManager.Load(filePath);
			return ddoSettings;
		}

		/// <summary>
		/// Сохранить настройки обфускации в файл.
		/// </summary>
		/// <param name="ddoSettings">Настройки обфускации.</param>
		/// <param name="filePath">Путь сохранения настроек обфускации.</param>
		public void SaveDdoSettings(DdoSettings ddoSettings, string filePath)
		{
			// The third argument, false, is passed through as given to DdoSettingManager.Save.
			DdoSettingManager.Save(ddoSettings, filePath, false);
		}

		/// <summary>
		/// Загрузить список запрещенных параметров.
		/// </summary>
		public ForbiddenRepository LoadForbiddenParameters()
		{
			// The file is looked for in the start-up directory. When it is absent, empty lists are
			// returned rather than null, so callers can enumerate them directly.
			var path = "forbidden_parameters" + Properties.Resources.XmlFileExtension;
			var truePath = Path.Combine(DefaultInitialDirectory, path);

			if (!File.Exists(truePath))
			{
				return new ForbiddenRepository { ForbiddenReferences = new List<string>(), ForbiddenParameters = new List<Guid>() };
			}
			return truePath.DeserializeFromFile<ForbiddenRepository>();
		}

		/// <summary>
		/// Получить настройки обфускации по умолчанию.
		/// </summary>
		public DdoSettings GetDefaultDdoSettings()
		{
			return new DdoSettings
			{
				Name = "Obfuscation",
				DdoDatabaseName = "ObfuscatedDB",
				ObfuscateMode = DbObfuscatorCore.Enums.ObfuscateMode.Default,
				DropBackup = false,
				DropDdoDatabase = true,
				UseExcluded = true,
				UseIncluded = false,
				IncludedReferences = new List<string>(),
				TruncateReferences = new List<string>(),
				ExcludeParameterTypes = new HashSet<SelroLia.DOCs.Data.ParameterTypeId>(),
				ObfuscateParameters = new HashSet<Guid>(),
				ClearParameters = new HashSet<Guid>(),
				ExcludedReferences = new List<string>(),
				ExcludedParameters = new HashSet<Guid>(),
				Database = { Platform = DatabaseServerType.SqlServer, Port = 1433 },
				SqlServerObfuscators = DefaultSqlServerObfuscatorsPath,
				CreateBackup = true
			};
		}

		/// <summary>
		/// Получить путь к файлу обфускаторов Sql Server'а по умолчанию.
		/// </summary>
		private string GetDefaultSqlServerObfuscatorsPath()
		{
			string path = Path.Combine(DefaultInitialDirectory, "SelroLia.DOCs.SqlServerObfuscators" + Properties.Resources.DllFileExtension);
			if (!File.Exists(path))
				return string.Empty;
			return path;
		}
	}
}
