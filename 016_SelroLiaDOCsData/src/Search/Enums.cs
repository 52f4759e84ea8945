using System;
using System.Runtime.Serialization;



namespace SelroLia.DOCs.Data.Search
{
	#region Logical Operator

	/// <summary>
	/// Данное перечисление определяет логические операторы, которые используются при объединении элементов поиска.
	/// </summary>
	[DataContract]
	public enum LogicalOperator
	{
		/// <summary>
		/// Ordinals are implicit: AND 0, OR 1, ELSE 2.
		/// </summary>
		[EnumMember]
		AND,
		[EnumMember]
		OR,
		[EnumMember]
		ELSE
	}
	#endregion

	#region Recursive Search Type

	/// <summary>
	/// Данное перечисление задает типы рекурсивного поиска объектов.
	/// </summary>
	[DataContract]
	[Flags]
	public enum RecursiveSearchType
	{
		/// <summary>
		/// Рекурсивный поиск выключен.
		/// </summary>		
		[EnumMember]
		Disabled = 0,

		/// <summary>
		/// Объекты, связанные с объектом первый объект, найдены (или не найдены) соответствующим образом,
		/// если возможен путь от найденного второго объекта в найденный первый,
		/// соединяя найденный второй объект цепочкой связей с найденным первым.
		/// </summary>
		[EnumMember]
		AllParents = 1,

        /// <summary>
        /// Объекты, связанные с объектом первый объект, найдены (или не найдены) соответствующим образом,
        /// если существует хотя бы одна связь между первым и вторым объектом, 
        /// такая, что вторая сторона данной связи является результатом поиска.
        /// </summary>
		[EnumMember]
		AllChildren = 2,

		/// <summary>
		/// Для внутреннего использования.
		/// </summary>
        [IgnoreDataMember]
		Any = AllParents | AllChildren,
	}
	#endregion

	#region Operation Type

	/// <summary>
	///  Данное перечисление указывает на тип операции, которая используется при формировании условия поиска.
	/// </summary>
	[DataContract]
	public enum OperationType
	{
		/// <summary>
		/// Members carry implicit ordinals, so new operations belong at the end; inserting one in
		/// the middle shifts every later value.
		/// </summary>
		[EnumMember]
		Equal,
		[EnumMember]	
		NotEqual,
		[EnumMember]
		GreaterThan,
		[EnumMember]
		GreaterThanOrEqual,
		[EnumMember]
		LessThan,
		[EnumMember]
		LessThanOrEqual,
		/// <summary>
		/// Is and IsNot follow the six comparison operators.
		/// </summary>
		[EnumMember]
		Is,
		[EnumMember]
		IsNot,
		[EnumMember]
		Like,
		[EnumMember]
		NotLike,
		[EnumMember]
		Contains,
		[EnumMember]
		NotContain,
		[EnumMember]
		StartsWith,
		[EnumMember]
		EndsWith,
		[EnumMember]
		IsOneOf,
		[EnumMember]
		IsNotOneOf,
		/// <summary>
		/// Full-text operators are not grouped together: NotExists lies between FullTextSearchMatch
		/// and the three word and phrase variants.
		/// </summary>
		[EnumMember]
		FullTextSearchMatch,
		[EnumMember]
		NotExists,
        [EnumMember]
        FullTextSearchByWord,
        [EnumMember]
        FullTextSearchByExactPhrase,
        [EnumMember]
        FullTextSearchByPhrase,
		/// <summary>
		/// MatchMask and NotMatchMask are the last ordinals; add new operations after them.
		/// </summary>
		[EnumMember]
		MatchMask,
		[EnumMember]
		NotMatchMask,
		[EnumMember]
		IsClass,
		[EnumMember]
		DoesNotEndWith,
		[EnumMember]
		ContainsNoCase,
		[EnumMember]
		NotContainsNoCase,
		/// <summary>
		/// The value is the list of bounds; the mail server's filters build it as a one-of term.
		/// </summary>
		[EnumMember]
		Between,
		[EnumMember]
		NotBetween,
		/// <summary>
		/// The object is in the hierarchy under the given object (any level).
		/// </summary>
		[EnumMember]
		AllChildren,
		/// <summary>
		/// A date's text form contains (or does not contain) the given text.
		/// </summary>
		[EnumMember]
		ContainsDateTime,
		[EnumMember]
		NotContainsDateTime,
		/// <summary>
		/// A mail item is (is not) in the given category.
		/// </summary>
		[EnumMember]
		ContainsMailCategory,
		[EnumMember]
		NotContainsMailCategory,
		/// <summary>
		/// A flag is set (not set).
		/// </summary>
		[EnumMember]
		IsTrue,
		[EnumMember]
		IsFalse,
		/// <summary>
		/// The object has the given item among its hierarchy's items (rewritten by the reader).
		/// </summary>
		[EnumMember]
		ItemIn,
	}
	#endregion

	#region Определяет способ сортировки

	/// <summary>
	/// Unspecified is -1, so Ascending is 0 and Descending is 1.
	/// </summary>
	[DataContract]
	public enum SortOrder
	{
		[EnumMember]
		Unspecified = -1,
		[EnumMember]
		Ascending,
		[EnumMember]
		Descending
	}

	#endregion

	#region SearchTargets

	/// <summary>
	/// Указывает тип объекта, к которому будет применяться поисковое условие.
	/// </summary>
	[DataContract]
	public enum SearchTargets
	{
		/// <summary>
		/// Параметр.
		/// </summary>
		[EnumMember]
		Parameter,

		/// <summary>
		/// Содержимое объектов, к которым привязаны файлы.
		/// </summary>
		[EnumMember]
		FileContent,

		/// <summary>
		/// Состояние объектов.
		/// </summary>
		[EnumMember]
		ObjectStages,

		/// <summary>
		/// Тип структурного элемента.
		/// </summary>
		[EnumMember]
		StructureTypes,

		/// <summary>
		/// Исполнение объектов.
		/// </summary>
		[EnumMember]
		Characteristics,
		[EnumMember]
		LinkObject,
		[EnumMember]
		BackLinkObject,
	}
	#endregion

	/// <summary>
	/// Default is 0, so an unset value means a plain object.
	/// </summary>
	[DataContract]
	public enum TermGroupItemType
	{
		/// <summary>
		/// Простой объект.
		/// </summary>
		[EnumMember]
		Default,

		/// <summary>
		/// Цифровой структурный элемент.
		/// </summary>
		[EnumMember]
		DigitalStructure
	}
}
