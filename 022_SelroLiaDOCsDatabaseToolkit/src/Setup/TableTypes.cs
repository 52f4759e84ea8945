/*
 * One table type, xRefsIntArrayTable, at 0, so Count is 1.
 */
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
	public enum TableTypes
	{
		[Platform(DatabaseEngine.PostgreSQL, DatabaseEngine.SQLite)]
		xRefsIntArrayTable,
		[AutoCreation(false)]
		Count
	}
}
