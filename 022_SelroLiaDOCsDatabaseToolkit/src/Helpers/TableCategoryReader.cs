/*
 * Looks up the TableCategoryAttribute category name of a SystemTables member, by member name or by
 * enum value, and returns an empty string when there is no such member or attribute.
 */
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Structure;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.DatabaseToolkit.Helpers
{
	public static class TableCategoryReader
	{
		public static string GetTableCategoryName(string tableName)
		{
			var systemTablesEnum = typeof(SystemTables);
			var tableMembers = systemTablesEnum.GetMember(tableName);
			if (tableMembers.Length == 0)
				return string.Empty;
			// Restricts the match to members declared on SystemTables itself; more than one
			// TableCategoryAttribute would make SingleOrDefault throw.
			var member = tableMembers.First(m => m.DeclaringType == systemTablesEnum);
			if (member.GetCustomAttributes(typeof(TableCategoryAttribute), false).SingleOrDefault() is TableCategoryAttribute attr)
				return attr.CategoryName;
			return string.Empty;
		}

		public static string GetTableCategoryName<T>(T table) where T : System.Enum
		{
			var attr = table.GetAttributeOfType<T, TableCategoryAttribute>();
			return attr != null ? attr.CategoryName : string.Empty;
		}
	}
}
