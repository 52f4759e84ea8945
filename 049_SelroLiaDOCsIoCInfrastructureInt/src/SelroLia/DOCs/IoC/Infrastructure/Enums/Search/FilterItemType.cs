namespace SelroLia.DOCs.IoC.Infrastructure.Enums.Search
{
	/// <summary>
	/// Тип условия для фильтрации списка объектов справочника или отчета
	/// </summary>
	public enum FilterItemType
	{
		/// <summary>
		/// Терм условия (правило без группы)
		/// </summary>
		Term,
		/// <summary>
		/// Логическая операция между условиями
		/// </summary>
		LogicalOperator,
		/// <summary>
		/// Группа условий
		/// </summary>
		Group,
		/// <summary>
		/// Условие
		/// </summary>
		Rule,
		/// <summary>
		/// Терм для правил по всему объекту
		/// </summary>
		OtherTerms
	}
}
