/*
 * Produces an SQLite DROP VIEW statement for the name given at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	internal sealed class SQLiteDropViewQuery : DropViewQuery
	{
		public SQLiteDropViewQuery(Database database, String tableName) 
			: base(database, tableName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// IF EXISTS lets the statement run when the view is absent. The view name is kept in
			// TableName and appended as is.
			builder.Append("DROP VIEW IF EXISTS ").Append(TableName);
		}
	}
}
