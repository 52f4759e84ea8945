/*
 * Builds a PostgreSQL DELETE FROM the table after the query name prefix, with the WHERE block
 * added by the base class from the query's conditions.
 */
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	internal sealed class PostgreSqlDeleteQuery : DeleteQuery
	{
		public PostgreSqlDeleteQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			AppendQueryName(builder);
			builder.Append("DELETE FROM ").Append(TableName);
			BuildWhereBlock(builder, context);
		}
	}
}
