namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Tells ordinary tables apart from change-log tables.
	/// </summary>
	public enum TableType
	{
		/// <summary>
		/// Таблица общего назначения
		/// </summary>
		Reference,
		/// <summary>
		/// Таблица журнала регистрации изменений
		/// </summary>
		LogDataChange
	}
}
