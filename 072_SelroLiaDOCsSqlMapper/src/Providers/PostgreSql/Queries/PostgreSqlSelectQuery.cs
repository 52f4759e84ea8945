/*
 * Builds a PostgreSQL SELECT from the base class's FROM, JOIN, WHERE, GROUP BY and ORDER BY
 * blocks, followed by LIMIT and OFFSET. A count-only query that also has a limit or offset is
 * wrapped: the inner query is built in default mode with an empty field list, and the outer query
 * counts its rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	/// <summary>Представляет запрос выборки данных PostgreSQL.</summary>
	internal sealed class PostgreSqlSelectQuery<TResult> : SelectQuery<TResult>
	{
		public PostgreSqlSelectQuery(Database database, string tableName, string alias) : base(database, tableName, alias) {}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			bool limitOffset = Top > 0 || Offset > 0;
			// Counting must run over the limited rows, not the whole table, so this case needs the
			// wrapping subquery.
			bool subSelect = Mode == SelectMode.CountOnly && limitOffset;
			var mode = Mode;
			var fields = _fields;

			if (subSelect)
			{
				mode = SelectMode.Default;
				fields = new List<QueryField>();
				builder.AppendLine("SELECT COUNT(*) AS \"COUNT\" FROM (\r\n");
			}

			BuildFromBlock(builder, context, mode, false, "(", ") ", null, fields);
			BuildJoinsBlock(builder, context);
			BuildWhereBlock(builder, context);
			BuildGroupByBlock(builder);

			// The check uses Mode rather than the local mode, so the counted inner query never
			// gets an ORDER BY.
			if (_orderFields.Count > 0 && Mode == SelectMode.Default)
			{
				BuildOrderByBlock(builder);
			}

			// Example: Top 10 and Offset 20 append " LIMIT 10 OFFSET 20". A value of zero omits
			// its clause.
			if (limitOffset)
			{
				builder.Append("\r\n ");

				if (Top > 0)
				{
					builder.Append(" LIMIT ").Append(Top);
				}

				if (Offset > 0)
				{
					builder.Append(" OFFSET ").Append(Offset);
				}
			}

			if (subSelect)
			{
				// Closes the wrapping subquery and gives it the alias r.
				builder.Append("\r\n) AS r");
			}
		}
	}
}
