using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Скрипты обновления схемы базы данных
	/// </summary>
	public enum UpdateScript
	{
		/// <summary>
		/// Параметры - добавляем поле "Порядок" в таблицы для поддержки вывода значений списка в порядке ввода
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateSupportsOrderColumn_35,

		/// <summary>
		/// Параметры - добавляем поле "Тип списка" в таблицу "Параметры"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateListTypeColumn_36,

		/// <summary>
		/// Параметры - создаём таблицу "Значения списка параметра"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateParameterListValuesTable_36,

		/// <summary>
		/// Обсуждения - корректируем таблицу "Параметры обсуждений"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		ReviewParametersTable_37,

		/// <summary>
		/// Обсуждения - корректируем таблицу "Классы обсуждений"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		ReviewClassesTable_37,

		/// <summary>
		/// Обсуждения - корректируем таблицу "Группы параметров обсуждений"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		ReviewParameterGroupsTable_38,

		/// <summary>
		/// Обмен данными - обновляем поля Код и Код привязки в таблице "Параметры"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParametersTable_38,

		/// <summary>
		/// Обмен данными - обновляем поля Код и Код привязки в таблице "Рабочий стол"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateDesktopTable_38,

		/// <summary>
		/// Обмен данными - обновляем поля Код и Код привязки в таблице "Состав пакетов обмена данными"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateChangelistObjectsTable_38,

		/// <summary>
		/// Обновляем таблицы "Страницы диалога", "Параметры диалога" и "Параметры таблицы диалога"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateDialogTables_38,

		/// <summary>
		/// Обновляем таблицу "Группы параметров" - тип "Номенклатура" переименован в "Группировка"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParameterGroupsTable_39,

		/// <summary>
		/// Создаём таблицу "Типы подписей"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateSignatureTypes_39,

		/// <summary>
		/// Создаём таблицу "Подписи"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateSignatures_39,

		/// <summary>
		/// Таблица "Группы доступа": добавляем поле "Системный тип"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddSystemTypeField_40,

		/// <summary>
		/// Обновляем значения системного типа для групп доступа
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateAccessGroupsSystemTypes_40,

		/// <summary>
		/// Заполняем таблицу "Типы подписей"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		FillSignatureTypes_40,

		/// <summary>
		/// Обновляем внешние связи действий прав доступа для групп доступа
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateFKAccessGroupCommandsAccessGroups_41,

		/// <summary>
		/// Обновляем типы подписей: тип Root становится Employee
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateSignatureTypes_42,

		/// <summary>
		/// Порядок не всегда верно создаётся внешний ключ
		/// Обновляем типы подписей: тип Root добавляем в табицу "Типы подписей" - корневой элемент для Employee
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		InsertSignatureTypes_42,

		/// <summary>
		/// Удаляем ссылки на группу доступа "Наблюдатели"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateFKAccessGroupCommandsAccessGroups_43,

		/// <summary>
		/// Исключаем разделители из групповых параметров
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParameterGroups_44,

		/// <summary>
		/// Перевод подписей в подчиненные таблицы
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateSignature_45,

		/// <summary>
		/// Обновляем связи CrossLinks для групп доступа и групп параметров
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateCrossLinks_46,

		/// <summary>
		/// Обновляем связи CrossLinks для связи типа Каталог.Вложения.Вложенные каталоги
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateCrossLinks_47,

		/// <summary>
		/// Обновляем CrossLinks устанавливаем признак Рекурсивной связи в дочерних классах.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateCrossLinks_48,

		/// <summary>
		/// Обновляем преобразование данных для параметра: Связанные подписи
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateSettings_49,

		/// <summary>
		/// Связи. Таблица "Подпись" SubDocs. 
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateSignature_50,

		/// <summary>
		/// Удаляем в группирующих параметорах группу параметров со строковым характером.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParameterGroups_51,

		/// <summary>
		/// Согласовываем типы полей в таблице 'Состав пакетов обмена данными' таблице "Технология преобразования"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateChangelistObjects_52,

		/// <summary>
		/// Активируем все связи ChangeTableGridColumns
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		ActivateLinks_53,

		/// <summary>
		/// Очищаем таблицы Свойства объектов БД, Задачи группы, Связи документов
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		ClearSettings_54,

		/// <summary>
		/// Очищаем данные в таблице Страницы диалога для значения типа "ПоставляемаяСтраницаДиалога".
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		ClearDialogPagesData_55,

		/// <summary>
		/// Удаляем группы параметров, если имеется уже такая группа параметров.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParameterGroups_56,

		/// <summary>
		/// Согласуем типы полей в таблицах Состав пакетов обмена и Состав пакетов обмена данными.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateChangelistObjects_57,

		/// <summary>
		/// Добавляем к названию группы доступа Администратор код локализации
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateAccess_60,

		/// <summary>
		/// Обновляем таблицу Классы данных
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateClassesTable_60,

		/// <summary>
		/// Обновляем таблицу Действия групп доступа. Порядок обновления критичен
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddExportAccessCommand_64,

		/// <summary>
		/// Таблицы обработчиков событий
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateEventHandlersTable_65,

		/// <summary>
		/// Обновление обработчиков событий
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateEventHandlersTable_66,

		/// <summary>
		/// Таблица истории событий
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateUserEventsTable_67,

		/// <summary>
		/// Обновление обработчиков событий
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateEventHandlersTable_68,

		/// <summary>
		/// Creates the parameter calculations schema for MS SQL, Oracle and Firebird only, like the
		/// neighbouring update scripts. Members are declared in the order the scripts are meant to
		/// run, and each member's integer value is its position. Inserting a member anywhere but
		/// just before Count shifts every later value and every later script's position in that
		/// order. That matters wherever the number, rather than the name, is stored or compared.
		/// The numeric suffix repeats for scripts in the same group, here two entries ending in 69,
		/// so the suffix alone cannot identify a script. The member name is what distinguishes
		/// them. Keep this entry directly after UpdateEventHandlersTable_68 and before
		/// UpdateParameters_69, so the calculations structure exists before the parameter update
		/// that follows in the same group runs.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateParameterCalculations_69,

		/// <summary>
		/// Parameter update in the same group as CreateParameterCalculations_69, declared after it
		/// so that it comes later in declaration order. Like the other script entries, it is
		/// limited by its platform attribute to MS SQL, Oracle and Firebird. PostgreSQL and Access
		/// are not listed, so this script does not apply to them, unlike the entries near the end
		/// that use DatabaseEngine.All.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParameters_69,

		/// <summary>
		/// Event table update for MS SQL, Oracle and Firebird. It sits after the event handler
		/// scripts ending in 65, 66 and 68 and the user events table script ending in 67. Its place
		/// in declaration order puts it after all of them. Moving it earlier would put it ahead of
		/// the scripts that create those tables.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateEventsTable_70,

		/// <summary>
		/// Changelist update for MS SQL, Oracle and Firebird. The suffix jumps from 70 to 72, and
		/// nothing in the sequence depends on the suffixes being contiguous. Position in the enum
		/// decides order, not the suffix value.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateChangelists_72,

		/// <summary>
		/// Таблица установленных конфигураций
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateInstalledConfigurations_73,

		/// <summary>
		/// Обновление группы параметров для стадий и состояний
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParameterGroups_74,

		/// <summary>
		/// Добавление межсерверной синхронизации для стадий и состояний
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateClasses_74,

		/// <summary>
		/// Обновление ACL для поддержки межсерверной синхронизации
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateAccessRights_74,

		/// <summary>
		/// Таблицы схем
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateSchemes_74,

		/// <summary>
		/// Таблицы стадий
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateStages_74,

		/// <summary>
		/// Таблица связи схемы и стадии
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateSchemeStages_74,

		/// <summary>
		/// Таблица связей
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateSchemeStagesGraph_74,

		/// <summary>
		/// Обновление названия типов для схем
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParameters_75,

		/// <summary>
		/// Таблица действий прав доступа
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddDisplayReferenceAccessCommand_77,

		/// <summary>
		/// Таблица классов данных
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddSupportsStagesField_78,

		/// <summary>
		/// Таблица классов данных
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateSupportsStagesField_78,

		/// <summary>
		/// Таблица групп параметров
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParameterGroups_80,

		/// <summary>
		/// Группы параметров для стадий
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateLinkedClasses_82,

		/// <summary>
		/// Таблица индексов класса
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddClassIndexesTable_83,

		/// <summary>
		/// Сброс флага нативной таблицы
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateClassTables_83,

		/// <summary>
		/// Обновление главного класса таблицы
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateClassesTable_86,

		/// <summary>
		/// Обновление главного класса таблицы
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateNomenclatureClasses_86,

		/// <summary>
		/// Таблица правил связи классов
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		DropClassLinkRules_87,

		/// <summary>
		/// Таблица групп параметров
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParameterGroups_87,

		/// <summary>
		/// Таблица настроек классов
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddClassGroupSettingsTable_89,

		/// <summary>
		/// Конвертация настроек класса для таблицы файлов
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		ConvertFileLinkSettings_90,

		/// <summary>
		/// Удаление xml-тэга для группы параметров
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		DeleteParameterGroupXmlTag_90,

		/// <summary>
		/// Обновление таблицы прав доступа
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateAccessRightsTable_92,

		/// <summary>
		/// Обновление таблице группы пользователей
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateAccessGroups_94,

		/// <summary>
		/// Каталоги
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddCatalogs_97,

		/// <summary>
		/// Папки для каталогов
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddCatalogFolders_97,

		/// <summary>
		/// Папки для каталогов
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddCatalogFolderItems_97,

		/// <summary>
		/// Проверка отката загрузки файлов с предыдущей версией файла
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateClasses_101,

		/// <summary>
		/// Откат созданного изменения для новых типов файлов
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateFileTypeAttributes_106,

		/// <summary>
		/// Удаляем дублирующиеся параметры, которые есть уже в таблице классов (Сертификат подписи автора, Сертификат проверки подписи автора)
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		DeleteClassParameters_106,

		/// <summary>
		/// Структура папок для Списков и Поисков
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddFilterFolders_108,

		/// <summary>
		/// Структура папок для Списков и Поисков
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddFilters_108,

		/// <summary>
		/// Структура папок для Списков и Поисков
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateCatalogFolders_109,

		/// <summary>
		/// Структура папок для Списков и Поисков
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateSearchFolders_109,

		/// <summary>
		/// Рабочие страницы
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddWorkingPages_112,

		/// <summary>
		/// Начальные страницы пользователя
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddStartPageUsers_112,

		/// <summary>
		/// Начальные страницы пользователя
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateWorkingPages_113,

		/// <summary>
		/// Добавление встроенных каталогов для АРМ Обзор, Поиск документов
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateCatalogFolders_116,

		/// <summary>
		/// Удаление данных из таблицы Классы, для таблиц 'Категории контрагентов', 'Группы объектов по уровню давления'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateClasses_117,

		/// <summary>
		/// Удаление данных из таблицы Классы по NativeTable, для таблиц 'Категории контрагентов', 'Группы объектов по уровню давления'
		/// Параметр у класса 'Группы объектов по уровню давления' 'Группа уровня давления' переименован в 'Группа объектов по уровню давления'
		/// Удаление параметров от классов 'Виды продукции и изделий', 'Наименования единиц измерения продукции по ОКЕИ', 'Категории объекта учета ОПО'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateClassesAndDialogs_118,

		/// <summary>
		/// Таблица классов - создание поля 'Уникальный индекс'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddUniqueIndexFields_119,

		/// <summary>
		/// Таблица параметров - переводим колонку 'Kod' в UNIQUEIDENTIFIER для MS SQL Server
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParametersTable_120,

		/// <summary>
		/// Таблица стадий - создание схемной связи с таблицей классов
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateStagesTable_123,

		/// <summary>
		/// Исправление связей в дереве классов
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		FixNomenclatureHierarchyErrors_123,

		/// <summary>
		/// Таблица всех пользователей, открывающих страницы диалога
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddDialogPageUsers_126,

		/// <summary>
		/// Обновление полей 'Пространство имён' и 'Пространство имён локализации' в таблице страниц диалога
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateDialogPages_126,

		/// <summary>
		/// Обновление страниц диалога для класса 'Виды стандартов'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateDialogPages_127,

		/// <summary>
		/// Обновление таблицы 'Группы параметров' для системного класса 'Виды стандартов'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParameterGroupsTable_129,

		/// <summary>
		/// Обновление таблицы 'Параметров' - изменение параметра "Род"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParametersTable_129,

		/// <summary>
		/// Обновление колонки 'Группы параметров' для системного класса 'Группы продукции'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		UpdateParameterGroupsTable_130,

		/// <summary>
		/// Добавление хранимой процедуры 'p_DropColumn_Objects' и 'p_DropColumnUnique_Objects'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		CreateDropColumnObjectsProc_135,

		/// <summary>
		/// Alters the date time offset routine for MS SQL, Oracle and Firebird. It is one of the
		/// last entries before the jump to five-digit suffixes. Entries from here on keep the same
		/// rule: a new script is appended just before Count, never inserted between existing
		/// members.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AlterGetDateTimeOffset_136,

		/// <summary>
		/// Adds the class stages routine. Its name matches the f_GetClassStages member of
		/// TableFunctions. That member has no platform attribute and is not marked to skip
		/// automatic creation, while this script is limited to MS SQL, Oracle and Firebird.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddGetClassStages_137,

		/// <summary>
		/// Adds the class unique indexes routine for MS SQL, Oracle and Firebird. It shares the
		/// suffix 137 with AddGetClassStages_137 and is declared after it. Its name matches
		/// f_GetClassUniqueIndexes in TableFunctions, which likewise carries no platform attribute.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		AddGetClassUniqueIndexes_137,

		/// <summary>
		/// Добавление колонки "Имя таблицы" в журнал событий
		/// </summary>
		[DatabasePlatform(DatabaseEngine.AllSupported)]
		CreateJournalingTableNameColumn_15032,

		/// <summary>
		/// Удаление колонки "Имя таблицы" в журнале событий
		/// </summary>
		[DatabasePlatform(DatabaseEngine.AllSupported)]
		order01DropJournalingTableNameColumn_15033,

		/// <summary>
		/// Добавление колонки "add LogDataTableName in JournalingTableNameColumn " всляе удаления колонки Имя таблицы в журнал событий
		/// </summary>
		[DatabasePlatform(DatabaseEngine.AllSupported)]
		order02CreateLogDataTableNameColumn_15033,

		/// <summary>
		/// Добавление колонки "Наименование события"
		/// </summary>
		[DatabasePlatform(DatabaseEngine.AllSupported)]
		CreateLogDataColumn_15034,

		/// <summary>
		/// Обновление имен типов событий 'Создан Пользователь'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.AllSupported)]
		ConvertUserDescriptionType01_15045,

		/// <summary>
		/// Обновление имен типов событий 'Удален Пользователь'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.AllSupported)]
		ConvertUserDescriptionType02_15045,

		/// <summary>
		/// Обновление имен типов событий 'Изменен Пользователь'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.AllSupported)]
		ConvertUserDescriptionType03_15045,

		/// <summary>
		/// Обновление имен типов событий 'Пользователь включен в группу'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.AllSupported)]
		ConvertUserDescriptionType04_15045,

		/// <summary>
		/// Обновление имен типов событий 'Создан сеанс с именем'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		ConvertSessionLogDescription01_15057,

		/// <summary>
		/// Обновление имен типов событий 'Сессия с именем прервана'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		ConvertSessionLogDescription02_15057,

		/// <summary>
		/// Обновление имен типов событий 'Сессия с именем отменена'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		ConvertSessionLogDescription03_15057,

		/// <summary>
		/// Обновление имен типов событий 'Сессия с именем закрыта'
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		ConvertSessionLogDescription04_15057,

		/// <summary>
		/// Количество скриптов обновления
		/// </summary>
		[AutoCreationAttribute(false)]
		Count,
	}
}
