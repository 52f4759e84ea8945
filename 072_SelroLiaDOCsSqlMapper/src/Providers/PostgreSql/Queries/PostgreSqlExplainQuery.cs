/*
 * Turns the owning query into a PostgreSQL EXPLAIN statement, so the plan describes exactly the
 * SQL that query generates.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
    // http://www.postgresql.org/docs/9.0/static/sql-explain.html
    sealed class PostgreSqlExplainQuery : ExplainQuery
    {
        public PostgreSqlExplainQuery(Database database, Query owner) : base(database, owner)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            builder.Append("EXPLAIN ");
            // The owner appends its SQL into the same builder and context, right after the
            // keyword.
            Owner.BuildSql(builder, context);
        }
    }
}
