/*
 * Writes one JOIN clause for OleDb: the join keyword, an optional parenthesised subquery, the
 * table with its alias, and then the ON condition. Cross joins and OUTER APPLY get no ON
 * condition.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal sealed class OleDbJoin : Join
    {
        public OleDbJoin(Query owner, string tableName, string alias) : base(owner, tableName, alias)
        {
        }

        internal override void BuildJoinSql(StringBuilder builder, SqlContext context, TermBlock additionalBlockTerm = null)
        {
            builder.AppendLine().Append(GetTypeString());
            if (SelectValues != null)
            {
                builder.AppendLine("(");
                // The subquery is built with its own fresh SqlContext, created with false, rather
                // than the outer context.
                SelectValues.BuildSql(builder, new SqlContext(false));
                builder.Append(") ");
            }
            builder.Append(TableName);
            // The alias is written only for a plain table, never when a subquery is present.
            if (Alias != null && SelectValues == null)
            {
                builder.Append(' ').Append(Alias);
            }
            JoinType type = Type;
            // Cross joins and OUTER APPLY stop here and get no ON clause.
            if (type == JoinType.CrossJoin || type == JoinType.OuterApply)
            {
                return;
            }
            // Any additional term block is passed on to the ON builder together with the join's
            // own condition.
            On.BuildSql(builder, context, "\r\n    ON", additionalBlockTerm);
        }
    }
}
