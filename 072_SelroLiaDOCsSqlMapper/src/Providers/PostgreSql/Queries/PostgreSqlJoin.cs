/*
 * Writes a PostgreSQL JOIN clause: the join keyword, an optional parenthesised sub-select, the
 * table name and alias, and then the ON condition.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	/// <summary>Представляет описание операции выполнения соединения PostgreSQL.</summary>
	internal sealed class PostgreSqlJoin : Join
	{
		public PostgreSqlJoin(Query owner, string tableName, string alias) : base(owner, tableName, alias) {}

		internal override void BuildJoinSql(StringBuilder builder,
			SqlContext context, TermBlock additionalBlockTerm = null)
		{
			builder.AppendLine().Append(GetTypeString());

			// A sub-select is built with a fresh SqlContext(false) and placed before TableName. In
			// that case the alias is not written.
			if (SelectValues != null)
			{
				builder.AppendLine("(");
				SelectValues.BuildSql(builder, new SqlContext(false));
				builder.Append(") ");
			}

			builder.Append(TableName);

			if (Alias != null && SelectValues == null)
			{
				builder.Append(' ').Append(Alias);
			}

			var type = Type;
			// Cross and natural joins take no ON clause, so the method returns before On is used.
			if (type == JoinType.CrossJoin || type == JoinType.NaturalJoin)
			{
				return;
			}

			On.BuildSql(builder, context, "\r\n    ON", additionalBlockTerm);
		}
	}
}
