/*
 * Produces SQL Server DELETE statements: the query name from AppendQueryName, then DELETE FROM the
 * table as written, then the conditions BuildWhereBlock adds using the context.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerDeleteQuery : DeleteQuery
    {
        public SqlServerDeleteQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(
            StringBuilder builder,
            SqlContext context)
        {
            AppendQueryName(builder);

            builder.Append("DELETE FROM ")
                .Append(TableName);

            BuildWhereBlock(builder, context);
        }
    }
}
