namespace SelroLia.DOCs.IoC.Infrastructure.Enums.Search
{
	/// <summary>
	/// Тип значения элемента условия.
	/// </summary>
	public enum ValueType
	{
		/// <summary>
		/// Параметр системы.
		/// </summary>
		Value,
		/// <summary>
		/// Переменная, которой передаётся параметр.
		/// </summary>
		Variable,
		/// <summary>
		/// Formula is 2 and KnowledgeBase 3. Inserting members here shifts Parameter from 4.
		/// </summary>
		Formula,
		KnowledgeBase,
		/// <summary>
		/// Параметр.
		/// </summary>
		Parameter,
	}
}
