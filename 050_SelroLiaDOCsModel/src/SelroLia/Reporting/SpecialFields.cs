using System;
using System.Data;

namespace SelroLia.Reporting
{
	/// <summary>
	/// The service columns of report tables. Their names start with "s_", which no object
	/// parameter does, so readers pass them over.
	/// </summary>
	public static class SpecialFields
	{
		public const String Prefix = "s_";

		/// <summary>
		/// The row key (auto-numbered integer).
		/// </summary>
		public const String PrimaryKey = "s_PK";

		/// <summary>
		/// The key of the parent row in the same table.
		/// </summary>
		public const String ParentId = "s_ParentID";

		public const String Order = "s_Order";

		public const String Level = "s_Level";

		public const String ParentComplexLinkId = "s_ParentComplexLinkId";

		public const String Selected = "s_Selected";

		private const String ForeignKeyPrefix = Prefix + "FK_";

		private const String ParentRelationPrefix = Prefix + "Parent_";

		public static Boolean IsSpecial(String name)
		{
			return name != null && name.StartsWith(Prefix, StringComparison.Ordinal);
		}

		/// <summary>
		/// The name of a column that holds the key of a row of the named table.
		/// </summary>
		public static String FormatForeignKey(String tableName)
		{
			return ForeignKeyPrefix + tableName;
		}

		public static Boolean IsForeignKey(String name)
		{
			return name != null && name.StartsWith(ForeignKeyPrefix, StringComparison.Ordinal);
		}

		/// <summary>
		/// A service column of a report's own (a column that reads no object parameter).
		/// </summary>
		public static String FormatCustomSpecialField(String name)
		{
			return Prefix + name;
		}

		/// <summary>
		/// The name of the relation from a table's rows to their parent rows in the same table.
		/// </summary>
		public static String GetParentRelationName(DataTable table)
		{
			return ParentRelationPrefix + table.TableName;
		}
	}
}
