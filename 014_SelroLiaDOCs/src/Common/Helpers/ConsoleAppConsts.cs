namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Exit codes are negative and grouped by range: -1 to -3 general, -10 to -13 configuration and
	/// switches, -20 to -23 update platform and database checks, and -251 to -255 runtime failures.
	/// </summary>
	public static class ConsoleAppConsts
	{
		/// <summary>
		/// These are public consts, so their values are baked into callers. Where only the low byte
		/// of an exit code is kept, -1 reads as 255, -255 reads as 1, and 0 stays 0.
		/// </summary>
		public static class ExitCodes
		{
			/// <summary>
			/// Код успешного выполнения программы.
			/// </summary>
			public const int Success = 0;

			/// <summary>
			/// Код ошибки при выполнении программы.
			/// </summary>
			public const int Failed = -1;

			/// <summary>
			/// Неверная версия или отсутствует .NET Framework.
			/// </summary>
			public const int NetFrameworkNotInstalled = -2;

			/// <summary>
			/// Не хватает привилегий для записи в файловые папки SelroLia DOCs или в реестр Windows.
			/// </summary>
			public const int AdminRightsRequired = -3;
			
			/// <summary>
			/// Файл конфигурации не был найден.
			/// </summary>
			public const int ConfigFileNotFound = -10;

			/// <summary>
			/// Файл конфигурации не корректен.
			/// </summary>
			public const int InvalidConfigFile = -11;
			
			/// <summary>
			/// Код ошибки при отсутствии переключателей.
			/// </summary>
			public const int SwitchesNotFound = -12;
			
			/// <summary>
			/// Код ошибки при не корректных значениях переключателей.
			/// </summary>
			public const int InvalidSwitch = -13;

			/// <summary>
			/// Платформа не поддерживается обновлением.
			/// </summary>
			public const int PlatformNotSupported = -20;

			/// <summary>
			/// Сервер БД не обнаружен обновлением.
			/// </summary>
			public const int DatabaseServerNotFound = -21;

			/// <summary>
			/// База данных не обнаружена обновлением.
			/// </summary>
			public const int DatabaseNotFound = -22;

			/// <summary>
			/// Не является базой данных системы DOCs.
			/// </summary>
			public const int NotDocsDatabase = -23;

			/// <summary>
			/// Версия операционной системы не поддерживается.
			/// </summary>
			public const int OSNotSupported = -251;

			/// <summary>
			/// Код ошибки при обработке необработанного исключения в потоке,.
			/// обработчик событий которого не был добавлен в DOCs.
			/// </summary>
			public const int ThreadUnhandledException = -252;

			/// <summary>
			/// Код ошибки при выполнении системой неверной операции, например, неверное изменение состояния объекта, 
			/// аргумент со значением null, запрос открытия соединения с базой данных при открытом соединении.
			/// </summary>
			public const int InvalidOperationException = -253;

			/// <summary>
			/// Код ошибки при истечении времени ожидания операции.
			/// </summary>
			public const int TimeoutException = -254;

			/// <summary>
			/// Код ошибки для всех необработанных в программе исключений.
			/// </summary>
			public const int UnhandledException = -255;
		}
	}
}
