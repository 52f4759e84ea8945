/*
 * Builds a query that sums a table's page sizes from SQLite's dbstat virtual table, giving the
 * table's storage size in bytes.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SqlMapper.Namings;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	internal sealed class SQLiteTableSizeQuery : TableSizeQuery
	{		
		public SQLiteTableSizeQuery(Database database, String tableName) 
			: base(database, tableName)
		{
		}

		#region Query construction
		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// The table name is stripped of its outer quote characters and its single quotes are
			// doubled. SUM returns NULL when no pages match.
			builder.Append("SELECT SUM(\"pgsize\") FROM \"dbstat\" WHERE name='").Append(TableName.Substring(1, TableName.Length - 2).Replace("'", "''")).Append('\'');
		}
		#endregion
	}
}
