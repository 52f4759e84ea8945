/*
 * Produces an SQLite DROP TABLE statement for the table name given at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	[SuppressMessage("Potential Code Quality Issues", "RECS0154:Parameter is never used")]
	internal sealed class SQLiteDropTableQuery : DropTableQuery
	{
		public SQLiteDropTableQuery(Database database, String tableName) 
			: base(database, tableName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// IF EXISTS makes dropping a missing table succeed rather than fail. The name is
			// appended exactly as stored, and the context is unused.
			builder.Append("DROP TABLE IF EXISTS ").Append(TableName);
		}
	}
}
