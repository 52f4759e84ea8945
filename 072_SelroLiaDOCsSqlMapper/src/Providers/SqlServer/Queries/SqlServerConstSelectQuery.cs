/*
 * Gives SQL Server a constant-select query that adds no behaviour of its own and only passes the
 * database and table name to its base.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerConstSelectQuery : ConstSelectQuery
    {
        public SqlServerConstSelectQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }
    }
}
