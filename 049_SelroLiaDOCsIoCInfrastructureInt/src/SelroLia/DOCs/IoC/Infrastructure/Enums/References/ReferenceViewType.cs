namespace SelroLia.DOCs.IoC.Infrastructure.Enums.References
{
	/// <summary>
	/// Представление ссылки
	/// </summary>
	public enum ReferenceViewType
	{
		/// <summary>
		/// Тип представления, при котором ссылка будет автоматически определяться.
		/// </summary>
		Default,

		/// <summary>
		/// Отображать объекты в виде таблицы.
		/// </summary>
		Grid,

		/// <summary>
		/// Отображать объекты в виде дерева.
		/// </summary>
		Tree,

		/// <summary>
		/// Отображать объекты в виде иерархии файлов.
		/// </summary>
		Explorer,
		/// <summary>
		/// Отображать объект в виде дерева с объектами
		/// </summary>
		TreeWithLinks,

		/// <summary>
		/// Отображать в "Результатах поиска"
		/// </summary>
		Search,
	}
}
