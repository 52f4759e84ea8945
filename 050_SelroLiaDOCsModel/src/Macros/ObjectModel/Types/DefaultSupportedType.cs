namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types
{
	/// <summary>
	/// Поддерживаемый тип для макросов и блок-схем
	/// </summary>
	public enum DefaultSupportedType
	{
		/// <summary>
		/// None = -1 lies outside the listed values and is not the default value 0, which is
		/// Custom.
		/// </summary>
		None = -1,
		/// <summary>
		/// Пользовательский тип
		/// </summary>
		[CodeDefaultInfoAttribute(Language.Neutral, "Object", "now editing" , "Object", "Item")]
		Custom = 0,

		/// <summary>
		/// Объект справочника
		/// </summary>
		ReferenceObject = 1,

		/// <summary>
		/// Список объектов справочника
		/// </summary>
		ReferenceObjectList,

		/// <summary>
		/// Иерархическая связь
		/// </summary>
		HierarchyLink,

		/// <summary>
		/// Список иерархических связей
		/// </summary>
		HierarchyLinkList,

		/// <summary>
		/// Диалоговое окно ввода
		/// </summary>
		InputDialog,

		/// <summary>
		/// Подпись к объекту
		/// </summary>
		[CodeDefaultInfoAttribute(Language.RU, "Подпись", Language.Neutral, "Подпись")]
		SignatureObject,

		/// <summary>
		/// Список подписей к объекту
		/// </summary>
		[CodeDefaultInfoAttribute(Language.RU, "Список подписей", Language.Neutral, "Список подписей")]
		SignatureObjectList,
		
		/// <summary>
		/// Режим доступа
		/// </summary>
		[CodeDefaultInfoAttribute(Language.RU, "Режим доступа", Language.Neutral, "Режим доступа")]
		AccessDirection,

		/// <summary>
		/// Тип маски
		/// </summary>
		[CodeDefaultInfoAttribute(Language.RU, "Тип маски", Language.Neutral, "Тип маски")]
		MaskType,

		/// <summary>
		/// Тип подписи
		/// </summary>
		[CodeDefaultInfoAttribute(Language.RU, "Тип цифровой подписи", Language.Neutral, "Тип цифровой подписи")]
		SignatureType,

		/// <summary>
		/// Список типов подписи
		/// </summary>
		[CodeDefaultInfoAttribute(Language.RU, "Тип цифровой подписи", Language.Neutral, "Типы цифровой подписи")]
		SignatureTypeList,

		/// <summary>
		/// Письмо
		/// </summary>
		[CodeDefaultInfoAttribute(Language.RU, "Письмо", "MailTask object", "Письмо", "Письма")]
		MailTask,

		/// <summary>
		/// Объект (значение пути, не являющееся объектом справочника).
		/// </summary>
		Object,

		/// <summary>
		/// Строка.
		/// </summary>
		String,
	}
}
