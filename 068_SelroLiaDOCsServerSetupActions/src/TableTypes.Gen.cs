using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Типы таблиц данных
	/// </summary>
	public enum TableTypes
	{
		/// <summary>
		/// Таблица Int-значений
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		xRefsIntArrayTable,

		/// <summary>
		/// Количество типов таблиц
		/// </summary>
		[AutoCreationAttribute(false)]
		Count,
	}
}
