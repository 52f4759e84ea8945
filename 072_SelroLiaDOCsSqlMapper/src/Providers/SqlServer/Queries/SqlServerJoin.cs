/*
 * Renders one JOIN clause for SQL Server. It starts a new line with the join keyword and then
 * writes either a parenthesised subquery or a plain table. A plain table gets its optional alias
 * and table hints. Every join type except cross and natural joins then gets an ON condition.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerJoin : Join
    {
        public SqlServerJoin(Query owner, string tableName, string alias) : base(owner, tableName, alias)
        {
        }

        internal override void BuildJoinSql(StringBuilder builder, SqlContext context, TermBlock additionalBlockTerm = null)
        {
            builder.AppendLine().Append(GetTypeString());

            // For a subquery, the SQL is wrapped in parentheses, and TableName written after it
            // acts as the derived table's name.
            if (SelectValues != null)
            {
                builder.AppendLine("(");
                {
                    SelectValues.BuildSql(builder, new SqlContext(false));
                }
                builder.Append(')').Append(' ');
            }
            
            builder.Append(TableName);
            
            // Alias and hints apply only to a real table; a subquery has already been named by
            // TableName.
            if (SelectValues == null)
            {
                if (Alias != null)
                    builder.Append(' ').Append(Alias);
                
                builder.Append(SqlServerHints.Get(Hints));
            }

            switch (Type)
            {
                case JoinType.CrossJoin:
                case JoinType.NaturalJoin:
                    break;
                
                default:
                    // The ON keyword starts a new indented line, and additionalBlockTerm is passed
                    // through to the condition builder.
                    On.BuildSql(builder, context, "\r\n    ON", additionalBlockTerm);
                    break;
            }
        }
    }
}
