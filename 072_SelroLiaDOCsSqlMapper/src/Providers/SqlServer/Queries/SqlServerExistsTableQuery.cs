/*
 * Asks SQL Server whether the name resolves to a user table: OBJECTPROPERTY returns 1 for a user
 * table, and ISNULL turns the null from an unknown name into 0.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerExistsTableQuery : ExistsTableQuery
    {
        public SqlServerExistsTableQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(
            StringBuilder builder,
            SqlContext context)
        {
            builder.Append("SELECT ISNULL(OBJECTPROPERTY(OBJECT_ID('")
                .Append(TableName)
                .Append("'), 'IsUserTable'), 0)");
        }
    }
}
