/*
 * Writes one join clause of an Oracle query: the join keyword from GetTypeString, then a
 * parenthesized subquery or a table name with optional alias, and an ON condition for every type
 * except the apply joins.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
    internal sealed class OracleJoin : Join
    {
        public OracleJoin(Query owner, string tableName, string alias)
            : base(owner, tableName, alias)
        {
        }

        internal override void BuildJoinSql(StringBuilder builder, SqlContext context, TermBlock additionalBlockTerm = null)
        {
            builder.AppendLine().Append(GetTypeString());

            if (SelectValues != null)
            {
                builder.AppendLine("(");
                // The subquery is rendered with a fresh SqlContext(false), not the outer context.
                SelectValues.BuildSql(builder, new SqlContext(false));
                builder.Append(") ");
            }

            builder.Append(TableName);
            // With a subquery, TableName follows its closing parenthesis and names it, so Alias is
            // not written as well.
            if (Alias != null && SelectValues == null)
            {
                builder.Append(' ').Append(Alias);
            }

            // CROSS APPLY and OUTER APPLY take no ON clause, so they return before the condition
            // is built.
            switch (Type)
            {
                case JoinType.CrossApply:
                case JoinType.OuterApply:
                    return;
            }

            // Any extra terms supplied by the caller are passed to the ON block together with the
            // join's own condition.
            On.BuildSql(builder, context, "\r\n    ON", additionalBlockTerm);
        }
    }
}
