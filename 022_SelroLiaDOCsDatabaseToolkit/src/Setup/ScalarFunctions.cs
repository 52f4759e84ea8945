/*
 * Seven scalar functions, each at the value of its position; Count is 7.
 */
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
	public enum ScalarFunctions
	{
		f_GetDatabaseVersion,
		f_GetProgramVersion,
		f_GetDateTimeOffset,
		f_GetTaskUsers,
		[Platform(DatabaseEngine.PostgreSQL)]
		f_GetMailItemCategories,
		[Platform(DatabaseEngine.SQLite)]
		f_GetXMLAttributeValue,
		f_GetTableRowsCount,
		[AutoCreation(false)]
		Count
	}
}
