using System.IO;
using System.Reflection;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Базовый класс для установки базы данных.
	/// </summary>
	public static class DatabaseSetup
	{
		public const string ServerSetupFolder = "ServerSetup";
		public const string ReferencesFolder = "References";

		public const string ServerSetupConfFileName = "ServerSetup.conf";
		public const string ServerSetupXmlConfigurationFileName = "SelroLia.DOCs.ServerSetup.Configuration.xml";

		private static string _configurationFilePath;

		/// <summary>
		///  Пусть к файлу установки по умолчанию.
		/// </summary>
		public static string DefaultSettingsFileName
		{
			// Resolved next to the executing assembly, so the result depends on where the
			// installer binaries sit, not on the current directory.
			get { return Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName, ServerSetupXmlConfigurationFileName); }
		}

		/// <summary>
		/// Текущий путь к файлу установки у пользователя.
		/// </summary>
		public static string SetupConfigurationFilePath { get; set; }

		public static bool CustomSetupConfigurationFile { get; set; }

		/// <summary>
		/// Пусть к файлу конфигурации, в котором будет храниться список всех задач
		/// </summary>
		public static string ConfigurationFilePath
		{
			// An explicitly set path wins; otherwise the per-language file under
			// ServerSetup/<two-letter UI language>/ServerSetup.conf is used. A relative result is
			// anchored to this assembly's folder, a rooted one is returned unchanged.
			get
			{
				string uiCultureName = ProductConfiguration.UICulture.TwoLetterISOLanguageName;
				// Both null and empty count as unset, so assigning an empty string restores the
				// per-language default.
				string filePath = string.IsNullOrEmpty(_configurationFilePath) ? Path.Combine(ServerSetupFolder, uiCultureName, ServerSetupConfFileName) : _configurationFilePath;
				string assemblyLocation = Path.GetDirectoryName(Assembly.GetAssembly(typeof(DatabaseSetup)).Location);
				return Path.IsPathRooted(filePath) ? filePath : Path.Combine(assemblyLocation, filePath);
			}

			set
			{
				// Every assignment is logged, including null or empty values that switch back to
				// the default path.
				ActionsLogger.NLog.Info("DatabaseSetup.ConfigurationFilePath = {0}", value);
				_configurationFilePath = value;
			}
		}

		/// <summary>
		/// Флаг обозначает, что при установке, мы должны проигнорировать конфликты в номенклатуре
		/// настроек, связанные с разграничением доступа.
		/// </summary>
		public static bool IgnoreNomenclatureErrors { get; set; }

		/// <summary>
		/// Параметр, предоставляющий возможность сбросить значения в таблице регенерации после создания базы данных.
		/// </summary>
		public static bool ResetSequences { get; set; }
	}
}
