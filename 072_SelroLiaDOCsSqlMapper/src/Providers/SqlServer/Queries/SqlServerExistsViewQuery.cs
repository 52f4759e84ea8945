/*
 * Checks for a SQL Server view by looking up the name with OBJECT_ID restricted to type V; a null
 * result maps to 0 and any found object maps to 1.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerExistsViewQuery : ExistsViewQuery
    {
        public SqlServerExistsViewQuery(Database database, string viewName)
            : base(database, viewName)
        {
        }

        internal override void BuildSql(
            StringBuilder builder,
            SqlContext context)
        {
            builder.Append("SELECT CASE WHEN OBJECT_ID('")
                .Append(ViewName)
                .Append("', 'V') IS NULL THEN 0 ELSE 1 END");
        }
    }
}
