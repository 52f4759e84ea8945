/*
 * Writes one JOIN clause of a SQLite SELECT. It writes the join keyword, then either the joined
 * table or a parenthesized subquery, then an optional alias, and finally the ON condition when the
 * join type uses one.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal sealed class SQLiteJoin : Join
    {
        public SQLiteJoin(Query owner, string tableName, string alias) : base(owner, tableName, alias) { }

        internal override void BuildJoinSql(StringBuilder builder, SqlContext context, TermBlock additionalBlockTerm = null)
        {
            // http://www.postgresql.org/docs/8.3/static/sql-select.html
            //
            // [ LEFT | RIGHT | INNER | FULL | CROSS ] [ OUTER ] JOIN table_name [ [ AS ] alias ]
            // { ON join_condition | USING ( join_column [, ...] ) }

            builder.AppendLine().Append(GetTypeString());

            // When a subquery is set, its SQL is written inside parentheses with a new
            // SqlContext(false). TableName then follows the closing bracket.
            if (SelectValues != null)
            {
                builder.AppendLine("(");
                SelectValues.BuildSql(builder, new SqlContext(false));
                builder.Append(") ");
            }

            builder.Append(TableName);

            // The alias is written only for a plain table, not after a subquery.
            if (Alias != null && SelectValues == null)
            {
                builder.Append(' ').Append(Alias);
            }

            // Cross and natural joins take no ON clause, so the method stops here. Every other
            // type writes On, together with the extra term block if one is given.
            if (Type == JoinType.CrossJoin || Type == JoinType.NaturalJoin)
            {
                return;
            }

            On.BuildSql(builder, context, "\r\n    ON", additionalBlockTerm);
        }
    }
}
