namespace SelroLia.DOCs.DatabaseObjects
{
	using System.Reflection;
	using Database;
	using Logging;
	using Logging.Objects;
	using Cache;
	using DatabaseObjects.Gateways;
	using DatabaseObjects.Gateways.Readers;

	/// <summary>
	/// Класс с методами для применения настроек из конфига.
	/// </summary>
	/// <example>
	/// <code language="в xml файле">
	/// &lt;configuration&gt;
	///   &lt;appSettings&gt;
	///   &lt;!--
	///     Используемый в операторах SQL синтаксис для «защищения» имен объектов (таблиц, полей, функций и т. п.).
	///     При автоматическом построении имен объектов в операторах SQL, содержащие спецсимволы имена заключаются в кавычки, например:
	///         SELECT [Имя таблицы].[Имя поля] FROM [Имя таблицы]
	///     Вместо имен с пробелами, символами и заглавной буквой могут быть использованы допустимые в данной СУБД имена, например:  
	///         SELECT L_NAME FROM L_TABLE
	///     При использовании такого синтаксиса в операторах SQL не будут применяться кавычки даже в случае, когда этого требует синтаксис данной СУБД:
	///         SELECT ТАБЛ.ИмяПоля FROM ТАБЛ,  вместо  SELECT ТАБЛ."ИмяПоля" FROM ТАБЛ
	///     Это может быть полезно для СУБД PostgreSQL и Oracle, если необходимо использовать регистро-зависимые имена (со строчными/прописными буквами)
	///     в пользовательских запросах, которые будут выполняться на стороне сервера. Например, при составлении запросов из таблицы Блокировки (LOCK),
	///     в которой имена таблиц зарегистрированы и начинаются с маленькой буквы. При STRICT_NAMING=true в Oracle необходимо будет использовать
	///     кавычки для задания этих имен (без этой опции они преобразуют в верхний регистр).
	///     По умолчанию true. Читается при обращении к БД, если секция не указана, используются значения по умолчанию.
	///     -->
	///     &lt;add key="StrictNaming" value="true"/&gt;
	///     &lt;!--
	///     Возвращать «плоские» значения форматированных параметров из справочников (полей, ...). Работает для параметров без множественности.
	///     Если «плоские» значения для параметров включены (FatTables=false), то в запросах к справочнику Документы будет возвращать для форматированных
	///     параметровдва поля, например:
	///     PARAMETER_4=35 - идентификатор записи в XREF-таблице, где сохранено форматированное значение;
	///     PARAMETER_4.VARCHAR=Блок 1 - форматированное значение параметра.
	///     Изначально флаг установлен в &lt;code&gt;false&gt;&lt;/code&gt;.
	///     Секция необязательна, если не указана — используются значения по умолчанию.
	///     -->
	///     &lt;add key="FatTables" value="false" /&gt;
	///     &lt;!--
	///     Форматировать даты, числа и денежные величины с учетом региональных установок. При запросах к данным, которые содержат колонки этих типов,
	///     для атрибутов и параметров будут возвращены особые колонки с уже отформатированными данными.
	///     Например, к таким атрибутам и параметрам будут добавлены значения во втором поле (2) с форматированными данными. Пример:
	///     DATE=2008-10-10 (оригинальные данные, тип Date),
	///     DATE.DATE=10.10.2008 12:00:00 (форматированные данные, тип VC);
	///     LONG=1000000 (оригинальные данные без форматирования, тип Integer),
	///     LONG.LONG=1 000 000 (форматированные данные, тип VC).
	///     -->
	///     &lt;add key="NormalizeAttributes" value="true"/&gt;
	///    &lt;/appSettings&gt;
	///
	///   &lt;!--настройки для сохранения блокировок и транзакций через NLog--&gt;
	///   &lt;nlog xmlns="http://www.nlog-project.org/schemas/NLog.xsd"
	///     xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"
	///     autoReload="true"
	///      throwExceptions="true"
	///      internalLogLevel="Off" internalLogFile="logs\nlog-internal.log"&gt;
	///     &lt;targets&gt;
	///       &lt;target xsi:type="File"
	///         name="FileStructure"
	///         fileName="logs\struct_log_${date:format=dd.MM.yyyy}.txt"&gt;
	///       &lt;/target&gt;
	///       &lt;target xsi:type="File"
	///         name="FileData"
	///         fileName="logs\struct_data_${date:format=dd.MM.yyyy}.txt"&gt;
	///       &lt;/target&gt;
	///       &lt;target xsi:type="Null" name="null" /&gt;
	///
	///     &lt;/targets&gt;
	///
	///     &lt;rules&gt;
	///       &lt;logger name="Structures"  minlevel="Trace" writeTo="FileStructure" /&gt;
	///       &lt;logger name="Locks" minlevel="Trace" writeTo="FileData" /&gt;
	///       &lt;logger name="Transactions" minlevel="Trace" writeTo="FileData" /&gt;
	///       &lt;logger name="Markers" minlevel="Trace" writeTo="FileData" /&gt;
	///       &lt;logger name="*" minlevel="Info" writeTo="FileStructure" /&gt;
	///       &lt;logger name="*" minlevel="Info" writeTo="null" /&gt;
	///     &lt;/rules&gt;
	///   &lt;/nlog&gt;
	/// &lt;/configuration&gt;
	/// </code>
	/// </example>
	public static class AppConfigSettings
	{
		/// <summary>
		/// Загрузить значения настроек.
		/// </summary>
		/// <param name="assembly">
		/// Сборка, из которой следует читать значения настроек. Является необязательным параметром.
		/// </param>
		public static void ReloadSettings(Assembly assembly = null)
		{
			// Every component reads its own keys from the configuration of the same assembly.
			// Passing null leaves each reader to pick the configuration; for FullTextSearchOptions
			// that is the entry assembly.
			Timeouts.ReloadAppConfiguration(assembly);
			DatabaseFeaturesOptions.ReloadAppConfiguration(assembly);
			// All three dialect function sets are reloaded on every call, whichever database is
			// actually in use.
			SqlSystemFunctions.ReloadAppConfiguration(assembly);
			PostgreSqlSystemFunctions.ReloadAppConfiguration(assembly);
			OracleSystemFunctions.ReloadAppConfiguration(assembly);
			SqlDatabaseGateway.ReloadAppConfiguration(assembly);
			AccessGateway.ReloadAppConfiguration(assembly);
			AccessRightsCacheGateway.ReloadAppConfiguration(assembly);
			BaseReferenceDataReader.ReloadAppConfiguration(assembly);
			ComplexHierarchyReferenceGateway.ReloadAppConfiguration(assembly);
			ServerSideCaches.ReloadAppConfiguration(assembly);
			ChildObjectsCache.ReloadAppConfiguration(assembly);
			// These two use Load rather than Reload, but ReloadSettings may be called many times.
			// They must therefore tolerate being run repeatedly.
			StructureLogContext.LoadAppConfiguration(assembly);
			DataLogContext.LoadAppConfiguration(assembly);
			DatabaseQueryExecuteLogging.ReloadAppConfiguration(assembly);
			// FullTextSearchOptions passes its value through a setter that throws for zero or
			// negative numbers. A bad FullTextSearchHttpMaxContentLength therefore surfaces as an
			// exception from this method. Because it is the last call, all earlier settings are
			// already applied.
			ConnectionPoolingOptions.InitFromAppConfiguration(assembly);
			FullTextSearchOptions.InitFromAppConfiguration(assembly);
		}
	}
}
