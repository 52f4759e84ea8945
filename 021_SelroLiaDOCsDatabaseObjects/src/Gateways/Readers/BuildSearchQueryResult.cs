namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using SelroLia.DOCs.Database.Select;

	/// <summary>
	/// Output of building the search subquery. Success shows whether the other values can be used.
	/// </summary>
	internal sealed class BuildSearchQueryResult
	{
		/// <summary>
		/// Удалось ли сформировать запрос?
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Сформированный запрос.
		/// </summary>
		public SelectQueryBuilder SearchQuery { get; set; }

		/// <summary>
		/// Используются ли первичные ключи иерархии?
		/// </summary>
		public bool UseHierarchyPrimaryKeys { get; set; }

		/// <summary>
		/// Алиас таблицы для перепривязки.
		/// </summary>
		public string RelinkTableAlias { get; set; }

		/// <summary>
		/// Алиас группы иерархии в результате запроса.
		/// </summary>
		public string HierarchyGroupResultAlias { get; set; }

		/// <summary>
		/// Поле группы иерархии в результате запроса.
		/// </summary>
		public string HierarchyGroupResultField { get; set; }

		/// <summary>
		/// Алиас поля группы иерархии в результате запроса.
		/// </summary>
		public string HierarchyGroupResultFieldAlias { get; set; }

		/// <summary>
		/// Был ли создан поисковый запрос.
		/// </summary>
		public bool HasCreatedSearchQuery { get; set; }
	}
}
