/*
 * Drops a SQL Server user table only if it exists, so running the statement for a missing table
 * does nothing instead of raising an error.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerDropTableQuery : DropTableQuery
    {
        public SqlServerDropTableQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(
            StringBuilder builder,
            SqlContext context)
        {
            // N'U' limits the OBJECT_ID lookup to user tables.
            builder.Append("IF OBJECT_ID(N'").Append(TableName).Append("', N'U') IS NOT NULL")
                .Append("\r\nDROP TABLE ").Append(TableName);
        }
    }
}
