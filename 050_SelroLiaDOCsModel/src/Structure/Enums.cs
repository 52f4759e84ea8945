using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Serialization;

namespace SelroLia.DOCs.Model.Structure
{
	/// <summary>
	/// Tags 0 to 3 equal the declared numeric values; reordering members would separate the two.
	/// </summary>
	[Serializable]
	public enum LinkVisibility
	{
		/// <summary>Ссылка не видна.</summary>
		[SerializationTag(0)]
		Invisible,

		/// <summary>Ссылка доступна для объектов со стороны "Master".</summary>
		[SerializationTag(1)]
		MasterOnly,

		/// <summary>Ссылка доступна для объектов со стороны "Slave".</summary>
		[SerializationTag(2)]
		SlaveOnly,

		/// <summary>Ссылка всегда доступна.</summary>
		[SerializationTag(3)]
		Anywhere
	}

	/// <summary>
	/// This enum has no serialization tags, so its numeric values 0 to 3 are what identify members.
	/// Do not reorder or insert members. The order mirrors LinkVisibility, with NotRequired in
	/// place of Invisible.
	/// </summary>
	[Serializable]
	public enum LinkRequired
	{
		NotRequired = 0,
		MasterOnly,
		SlaveOnly,
		Anywhere
	}

	/// <summary>
	/// This enum has no tags; the values 0 to 2 identify members, in the same order as
	/// ReferenceVisibility.
	/// </summary>
	[Serializable]
	public enum ParameterGroupVisibility
	{
		Invisible = 0,
		Visible,
		InvisibleInCatalog
	}

	/// <summary>
	/// EnumMember without a Value makes data contract serialization write the member name. Renaming
	/// a member breaks data already written.
	/// </summary>
	[Serializable]
	public enum LinkType
	{
		[EnumMember]
		Undefined = 0,

		[EnumMember]
		ManyToMany,

		[EnumMember]
		OneToMany,

		[EnumMember]
		OneToOne,

		[EnumMember]
		ManyToOne,

		[EnumMember]
		AnyReference,

		/// <summary>
		/// Определяет запрос на поиск, как псевдо-связь (<see cref="GroupSearchQuery"/>)
		/// </summary>
		[EnumMember]
		SearchQuery = 6
	}

	/// <summary>
	/// This enum has no tags; the values 0 to 2 identify members, in the same order as
	/// ParameterGroupVisibility.
	/// </summary>
	public enum ReferenceVisibility
	{
		Invisible = 0,
		Visible,
		InvisibleInCatalog
	}

	/// <summary>
	/// Tags 0 to 2 follow declaration order, the same layout as ParameterGroupHierarchyType.
	/// </summary>
	public enum ReferenceHierarchyType
	{
		[SerializationTag(0)]
		None,
		[SerializationTag(1)]
		Simple,
		[SerializationTag(2)]
		Complex
	}

	public enum ParameterGroupHierarchyType
	{
		[SerializationTag(0)]
		None,
		[SerializationTag(1)]
		Simple,
		[SerializationTag(2)]
		Complex
	}

	/// <summary>
	/// Тип доступа к изменению параметра
	/// </summary>
	[Serializable]
	public enum ParameterEditType
	{
		/// <summary>
		/// Изменения параметра может выполняться из интерфейса (в строке Объекта структуры).
		/// </summary>
		[SerializationTag(1)]
		ChangeFromUIAllowed = 1,

		/// <summary>
		/// Изменения параметра может выполняться из интерфейса (в строке Объекта структуры),
		/// и из интерфейса Таблица / Грид.
		/// </summary>
		[SerializationTag(3)]
		ChangeFromGridAllowed = 3,

		/// <summary>
		/// Изменения параметра из интерфейса (в строке Объекта структуры) - запрещены.
		/// </summary>
		[SerializationTag(0)]
		ChangeFromUIDenied = 0,

		/// <summary>
		/// Изменения параметра (в любом визуальном интерфейсе, и при открытии объекта) - запрещены.
		/// </summary>
		[SerializationTag(2)]
		AnyChangeDenied = 2,

		/// <summary>
		/// Изменения параметра - запрещены из интерфейса Таблица / Грид.
		/// </summary>
		[SerializationTag(4)]
		ChangeFromGridDenied = 4
	}

	/// <summary>
	/// Представляет доступ до параметра
	/// </summary>
	[Serializable]
	public enum ParameterActivityStatus
	{
		[SerializationTag(0)] AccessDenied,
		[SerializationTag(1)] AdministrateOnly,
		[SerializationTag(2)] Normal
	}

	/// <summary>
	/// Представляет доступ до многогостности
	/// </summary>
	[Serializable]
	public enum GroupActivityStatus
	{
		/// <summary>
		/// Tags 0 to 2 follow declaration order; NeedRegenerate sits between AccessDenied and
		/// Normal.
		/// </summary>
		[SerializationTag(0)]
		AccessDenied,
		[SerializationTag(1)]
		NeedRegenerate,
		[SerializationTag(2)]
		Normal
	}

	/// <summary>
	/// Every value except Normal is a distinct bit: 1, 2, 4 and 8. Members are serialized by name
	/// through EnumMember.
	/// </summary>
	[Serializable]
	public enum ReferenceDataObjectState
	{
		/// <summary>Нормальный объект.</summary>
		[EnumMember] Normal = 0,

		/// <summary>Объект ошибки (Error object).</summary>
		[EnumMember] Error = 1,

		/// <summary>Объект-Прототип (Reference and Document data object).</summary>
		[EnumMember] Prototype = 2,

		/// <summary>Частичный объект.</summary>
		[EnumMember] Partial = 4,

		/// <summary>Приватный объект.</summary>
		[EnumMember] PrivateFolder = 8
	}

	[Flags]
	public enum ExtendedParameterInfoOptions
	{
		/// <summary>
		/// Значения параметра, заданые вне стандартных единиц, будут сохранены в новых единицах измерения параметра. Параметр изменяет свои единицы измерения. Не указан, по умолчанию.
		/// </summary>
		[EnumMember] None = 0,

		/// <summary>
		/// Default is 35 = 32 + 2 + 1, that is Visible | CanChangeUnit | SaveInBaseUnit. It
		/// therefore contains both unit options and does not contain Required.
		/// </summary>
		[EnumMember] Default = 35,

		/// <summary>
		/// Значения параметра, заданые вне стандартных единиц, преоброязуются в базовые единицы параметра.
		/// Значения хранится в базовых едницах. Свойство AdditionalUnits (дополнительные единицы) недоступно для параметра.
		/// </summary>
		[EnumMember] SaveInBaseUnit = 1,

		/// <summary>
		/// Значения параметра, заданые вне стандартных единиц, преоброязуются в базовые единицы перемнной.
		/// При позднейшем изменении объекта база обновляет единицы измерения параметра на единицы, количество которых минимально
		/// для хранения значения. Указан по умолчанию.
		/// </summary>
		[EnumMember] CanChangeUnit = 2,

		/// <summary>
		/// Требуется заполнить значение параметра при выборе из коллекции расширенных параметров.
		/// </summary>
		[EnumMember] Required = 16,

		/// <summary>
		/// Отобразить в коллекции расширенных параметров данный параметр. По умолчанию параметр отображён.
		/// </summary>
		[EnumMember] Visible = 32
	}

	/// <summary>
	/// Тип системного объекта
	/// </summary>
	[Serializable]
	public enum SystemObjectType
	{
		/// <summary>
		/// Не системный объект
		/// </summary>
		[SerializationTag(0)]
		NotSystem = 0,

		/// <summary>
		/// Объект не будет удален командой Delete Object
		/// </summary>
		[SerializationTag(1)]
		Undeletable = 1,

		/// <summary>
		/// Объект нет смысла открывать на изменение (менять свойства объекта и его параметры чревато последствиями),
		/// т.е. текущий пользователь не должен видеть данный объект как доступный на изменение. Блокируется реквизит ОБЪЕКТА "Только для чтения".
		/// </summary>
		[SerializationTag(2)]
		ReadOnly = 2,

		/// <summary>
		/// При импорте объект данного типа не будет обновлён. Объекты нельзя удалить.
		/// </summary>
		[SerializationTag(3)]
		NotReplace = 3,

		/// <summary>
		/// При импорте изменянть дату изменения объекта и обновлять данные объекта нельзя. Объекты можно удалить.
		/// </summary>
		[SerializationTag(4)]
		NotChange = 4,

		/// <summary>
		/// При переводе файлового сервера MasterDOCS на другой компьютер  - данный сервер не переводится.
		/// </summary>
		[SerializationTag(5)]
		NotTransferMasterServer = 5
	}

	/// <summary>
	/// Every value is explicit and the list is not in numeric order, so the number, not the
	/// position, identifies each parameter. The compiler accepts duplicate values, so a new member
	/// must be checked against all values already listed. The values 48 and 49 are not used here.
	/// </summary>
	public enum SystemParameterType
	{
		NotSystem = 0,
		ObjectId = 2,
		HierarchyLinkId = 29,
		Guid = 6,
		Version = 3,
		ClientView = 5,
		Author = 9,
		CreationDate = 10,
		Editor = 11,
		EditDate = 12,
		Class = 13,
		Parent = 15,
		Order = 19,
		Stage = 22,
		StageEditDate = 46,
		/// <summary>
		/// Keep this obsolete member so that 23 stays reserved and is not given to a new parameter.
		/// </summary>
		[Obsolete]
		LinkedToNomenclature = 23,
		Deleted = 7,
		IsPrimary = 18,
		LogicalObjectGuid = 30,
		RevisionName = 31,
		LastRevisionName = 36,
		SourceRevisionName = 45,
		IsActualRevision = 35,
		AccessLevel = 34,
		Owner = 33,
		OnBehalfOf = 37,
		CredentialId = 38,
		StartDate = 39,
		EndDate = 40,
		DesignContextId = 41,
		OriginalId = 42,
		DeletedInDesignContext = 43,
		ConflictWithOriginal = 44,
		MasterServer = 47,
		AutoSelectRevision = 32,
		IsRevisionsContainer = 50,
		StructureTypeId = 51,
		InstanceGroupGuid = 52,
		InstanceSequenceNumbers = 53,
		IsStandaloneProduct = 54,
		InstanceMappingType = 55
	}

	/// <summary>
	/// Tags 0 to 35 follow declaration order; append new references with tag 36 and never renumber.
	/// </summary>
	[Serializable]
	public enum SpecialReference
	{
		/// <summary>
		/// Файлы
		/// </summary>
		[SerializationTag(0)]
		Files,

		/// <summary>
		/// Серверы файлов
		/// </summary>
		[SerializationTag(1)]
		FileServers,

		/// <summary>
		/// Кэширующие файловые серверы
		/// </summary>
		[SerializationTag(2)]
		CachingFileServers,

		/// <summary>
		/// Пользователи
		/// </summary>
		[SerializationTag(3)]
		Users,

		/// <summary>
		/// Единицы измерения
		/// </summary>
		[SerializationTag(4)]
		Units,

		/// <summary>
		/// Значки
		/// </summary>
		[SerializationTag(5)]
		Icons,

		/// <summary>
		/// Сообщения
		/// </summary>
		[SerializationTag(6)]
		Messages,

		/// <summary>
		/// Проекты
		/// </summary>
		[SerializationTag(7)]
		Projects,

		/// <summary>
		/// Классификаторы
		/// </summary>
		[SerializationTag(8)]
		Classifiers,

		/// <summary>
		/// Коды Классификаторов
		/// </summary>
		[SerializationTag(9)]
		ClassifiersCodeElements,

		/// <summary>
		/// Ресурсы
		/// </summary>
		[SerializationTag(10)]
		Resources,

		/// <summary>
		/// Календарь
		/// </summary>
		[SerializationTag(11)]
		Calendar,

		/// <summary>
		/// Рабочие процессы
		/// </summary>
		[SerializationTag(12)]
		Workflow,

		/// <summary>
		/// Рабочие области
		/// </summary>
		[SerializationTag(13)]
		WorkingAreas,

		/// <summary>
		/// Документы
		/// </summary>
		[SerializationTag(14)]
		Documents,

		/// <summary>
		/// Запросы
		/// </summary>
		[SerializationTag(15)]
		SearchQueries,

		/// <summary>
		/// Макросы
		/// </summary>
		[SerializationTag(16)]
		Macros,

		/// <summary>
		/// Отчёты
		/// </summary>
		[SerializationTag(17)]
		Reports,

		/// <summary>
		/// Генераторы отчётов
		/// </summary>
		[SerializationTag(18)]
		ReportGenerators,

		/// <summary>
		/// Глобальные параметры
		/// </summary>
		[SerializationTag(19)]
		GlobalParameters,

		/// <summary>
		/// Номенклатура
		/// </summary>
		[SerializationTag(20)]
		Nomenclature,

		/// <summary>
		/// Разделы спецификации
		/// </summary>
		[SerializationTag(21)]
		BomSections,

		/// <summary>
		/// Материалы
		/// </summary>
		[SerializationTag(22)]
		Materials,

		/// <summary>
		/// Маркировка материалов
		/// </summary>
		[SerializationTag(23)]
		MaterialsMark,

		/// <summary>
		/// Визуальные свойства материалов
		/// </summary>
		[SerializationTag(24)]
		MaterialsVisualProperties,

		/// <summary>
		/// Заказы
		/// </summary>
		[SerializationTag(25)]
		Orders,

		/// <summary>
		/// Заказы на позиции
		/// </summary>
		[SerializationTag(26)]
		OrdersPositions,

		/// <summary>
		/// Планы
		/// </summary>
		[SerializationTag(27)]
		SchedulingPlans,

		/// <summary>
		/// Партии
		/// </summary>
		[SerializationTag(28)]
		Batches,

		/// <summary>
		/// Задачи
		/// </summary>
		[SerializationTag(29)]
		SchedulingTasks,

		/// <summary>
		/// База знаний
		/// </summary>
		[SerializationTag(30)]
		KnowledgeBase,

		/// <summary>
		/// Сертификаты
		/// </summary>
		[SerializationTag(31)]
		Certificates,

		/// <summary>
		/// Новигационная панель
		/// </summary>
		[SerializationTag(32)]
		NavigationPanel,

		[SerializationTag(33)]
		Tasks,

		/// <summary>
        /// Пользовательские окна
        /// </summary>
        [SerializationTag(34)]
        UserDialogs,

        /// <summary>
        /// Уполномоченные учетные записи.
        /// </summary>
		[SerializationTag(35)]
        Credentials
    }
}
