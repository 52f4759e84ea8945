using SelroLia.DOCs.Database;
using System.Diagnostics.CodeAnalysis;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Перечисление всех возможных скалярных функций базы данных.
	/// Примечание: Минимальную версию БД можно указать значениями этих свойств - <see cref="IntroducedVersionAttribute"/>, <see cref="IntroducedMajorServerVersionAttribute"/>
	/// </summary>
	public enum ScalarFunctions
	{
		f_GetDatabaseVersion,

		f_GetProgramVersion,

		f_GetDateTimeOffset,

		/// <summary>
		/// Members marked AutoCreation(false) are not created by default.
		/// </summary>
		[AutoCreation(false)]
		f_GetTaskUsers,

		[DatabasePlatform(DatabaseEngine.MSSQL)]
		[AutoCreation(false)]
		f_GetMailItemCategories,

		/// <summary>
		/// Exists only on Postgre databases.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		f_GetXMLAttributeValue,

        f_GetTableRowsCount,
        [DatabasePlatform(DatabaseEngine.PostgreSql)]
        f_GetTableRowsExists,

        /// <summary>
        /// Получить описание таблицы.
        /// </summary>
        f_GetTableDescription,

        /// <summary>
        /// Count is excluded from auto-creation, so it never becomes a database function.
        /// </summary>
        [AutoCreation(false)]
		Count
	}
}
