/*
 * Writes an SQLite DELETE statement for one table: an optional query-name prefix, then DELETE
 * FROM, then a WHERE block built by the shared query code.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	internal sealed class SQLiteDeleteQuery : DeleteQuery
	{
		#region Конструктор.
		public SQLiteDeleteQuery(Database database, String tableName) 
			: base(database, tableName)
		{
		}
		#endregion

		#region Построение запроса.
		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
            // The query name is appended first so that it leads the SQL text.
            AppendQueryName(builder);
            builder.Append("DELETE FROM ").Append(TableName);
			// The context is passed through so the base WHERE builder can use it.
			BuildWhereBlock(builder, context);
		}
		#endregion
	}
}
