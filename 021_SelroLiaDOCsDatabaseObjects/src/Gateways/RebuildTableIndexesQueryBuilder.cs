using System;
using System.Globalization;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Builds the Oracle statement that rebuilds every index of a table (ALTER INDEX ... REBUILD
	/// for each index the schema's catalogue lists for it). The table name is passed as a
	/// parameter of the catalogue query.
	/// </summary>
	internal static class RebuildTableIndexesQueryBuilder
	{
		public static Query Create<TEnum>(TEnum tableName, DatabaseGateway database) where TEnum : Enum
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			var query = new RawQuery(database, string.Empty, false);
			// Oracle keeps unquoted names in upper case in its catalogue.
			string name = database.Naming.GetTableNameOnly(tableName.EnumToString()).Trim('"').ToUpper(CultureInfo.InvariantCulture);
			query.RawSql =
				"BEGIN FOR i IN (SELECT index_name FROM user_indexes WHERE table_name = " + query.Escape(name) +
				" AND index_type <> 'LOB') LOOP EXECUTE IMMEDIATE 'ALTER INDEX \"' || i.index_name || '\" REBUILD'; END LOOP; END;";
			return query;
		}
	}
}
