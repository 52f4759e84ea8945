namespace SelroLia.DOCs.ServerSetup.Configuration
{
	using System;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	#region Перечисления

	#region AppendModeOverride
	/// <summary>
	/// Перечисление значений, определяющих режим перезаписи конфигурации при применении пакета.
	/// </summary>
	[DataContract]
	[Flags]
	public enum AppendModeOverride
	{
		/// <summary>
		/// Без перезаписи существующих элементов конфигурации
		/// </summary>
		[EnumMember]
		None = 0,
		/// <summary>
		/// Перезапись групп параметров
		/// </summary>
		[EnumMember]
		ParameterGroups = 1,
		/// <summary>
		/// Перезапись параметров
		/// </summary>
		[EnumMember]
		Parameters = 2,
		/// <summary>
		/// Перезапись классов
		/// </summary>
		[EnumMember]
		Classes = 4,
		/// <summary>
		/// Перезапись событий
		/// </summary>
		[EnumMember]
		Events = 8,
		/// <summary>
		/// Перезапись этапов
		/// </summary>
		[EnumMember]
		Stages = 16,
		/// <summary>
		/// Перезапись настроек подписей
		/// </summary>
		[EnumMember]
		Signatures = 32,
		/// <summary>
		/// Перезапись каталогов
		/// </summary>
		[EnumMember]
		Catalogs = 64,
		/// <summary>
		/// Перезапись настроек сервера
		/// </summary>
		[EnumMember]
		Settings = 128,
		/// <summary>
		/// Перезапись диалогов
		/// </summary>
		[EnumMember]
		Dialogs = 256,
		/// <summary>
		/// Перезапись объектов-ссылок
		/// </summary>
		[EnumMember]
		Objects = 512,
		/// <summary>
		/// Перезапись порядка вкладок диалоговых окон
		/// </summary>
		[EnumMember]
		DialogPageOrder = 1024,
		/// <summary>
		/// Перезапись атрибутов классов
		/// </summary>
		[EnumMember]
		ClassesAttributes = 2048,
		/// <summary>
		/// Перезапись формата отображения объектов
		/// </summary>
		[EnumMember]
		ObjectFormat = 4096,

		/// <summary>
		/// Перезапись групп параметров, параметров, классов и событий
		/// </summary>
		[EnumMember]
		Structure = ParameterGroups | Parameters | Classes | Events,

		/// <summary>
		/// Перезапись любых объектов
		/// </summary>
		[EnumMember]
		All = ParameterGroups | Parameters | Classes | Events | Stages | Signatures | Catalogs | Settings | Dialogs | Objects | DialogPageOrder | ClassesAttributes | ObjectFormat
	}

	#endregion

	#region CheckExistsObjectType

	/// <summary>
	/// Перечисление значений, определяющих тип объекта конфигурации, по которому осуществляется проверка его существования.
	/// </summary>
	[DataContract]
	public enum CheckExistsObjectType
	{
		/// <summary>
		/// Группа параметров
		/// </summary>
		[EnumMember]
		ParameterGroup
	}

	#endregion

	#region DeleteObjectType

	/// <summary>
	/// Перечисление значений, определяющих тип объекта конфигурации для удаления.
	/// </summary>
	[DataContract]
	public enum DeleteObjectType
	{
		/// <summary>
		/// Неопределённый тип объекта
		/// </summary>
		[EnumMember]
		Undefined,
		/// <summary>
		/// Параметр
		/// </summary>
		[EnumMember]
		Parameter,
		/// <summary>
		/// Группа диалоговых окон
		/// </summary>
		[EnumMember]
		DialogGroup,
		/// <summary>
		/// Вкладка диалогового окна
		/// </summary>
		[EnumMember]
		DialogPage,
		/// <summary>
		/// Класс
		/// </summary>
		[EnumMember]
		Class,
		/// <summary>
		/// Объект-ссылка
		/// </summary>
		[EnumMember]
		ReferenceObject,
		/// <summary>
		/// Обработчик событий
		/// </summary>
		[EnumMember]
		EventHandler,
		/// <summary>
		/// Параметры класса
		/// </summary>
		[EnumMember]
		ClassGroupSettings,
		/// <summary>
		/// Стадии жизненного цикла
		/// </summary>
		[EnumMember]
		SchemeStages,
		/// <summary>
		/// Объект дочернего класса
		/// </summary>
		[EnumMember]
		ChildClassObject,
		/// <summary>
		/// Событие
		/// </summary>
		[EnumMember]
		Event,
		/// <summary>
		/// Группа параметров
		/// </summary>
		[EnumMember]
		ParameterGroup,
		/// <summary>
		/// Представление
		/// </summary>
		[EnumMember]
		View,
		/// <summary>
		/// Каталог
		/// </summary>
		[EnumMember]
		Catalog,
		/// <summary>
		/// Папка каталога
		/// </summary>
		[EnumMember]
		CatalogFolder,
		/// <summary>
		/// Диалог
		/// </summary>
		[EnumMember]
		Dialog,
		/// <summary>
		/// Папка каталога рекурсивно
		/// </summary>
		[EnumMember]
		CatalogFolderRecursive,
	}

	#endregion

	#region SetObjectType
	/// <summary>
	/// Перечисление значений, определяющих тип объекта конфигурации для задания его свойств вручную.
	/// </summary>
	[DataContract]
	public enum SetObjectType
	{
		/// <summary>
		/// Группа параметров
		/// </summary>
		[EnumMember]
		ParameterGroup
	}

	#endregion

	#region SpecialReference

	/// <summary>
	/// Перечисление значений, определяющих объект-ссылку со специальным назначением.
	/// </summary>
	[DataContract]
	public enum SpecialReference
	{
		/// <summary>
		/// Не в качестве объекта-ссылки со специальным значением (нормальный объект-ссылка).
		/// </summary>
		[EnumMember]
		NotSpecial = 0,

		/// <summary>
		/// Файл-сервер.
		/// </summary>
		[EnumMember]
		FileServers = 1,

		/// <summary>
		/// Кэширующий файл-сервер.
		/// </summary>
		[EnumMember]
		CachingFileServers = 2,

		/// <summary>
		/// Локальный файл.
		/// </summary>
		[EnumMember]
		Files = 3,

		/// <summary>
		/// Объект справочника.
		/// </summary>
		[EnumMember]
		Nomenclature = 4,

		/// <summary>
		/// Исключения структуры изделия.
		/// </summary>
		[EnumMember]
		ProductsStructuresExclusions = 5,

		/// <summary>
		/// Элемент базы процессов.
		/// </summary>
		[EnumMember]
		Workflow = 6,

		/// <summary>
		/// Представление навигатора файлов.
		/// </summary>
		[EnumMember]
		NavigationPanel = 7,

		/// <summary>
		/// Роботы (xml-боты).
		/// </summary>
		[EnumMember]
		Robots = 8,
	}
	#endregion

	#endregion
}
