/*
 * Produces DROP VIEW IF EXISTS for the given name, so dropping an absent view does not raise an
 * error.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerDropViewQuery : DropViewQuery
    {
        public SqlServerDropViewQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(
            StringBuilder builder,
            SqlContext context)
        {
            builder.Append("DROP VIEW IF EXISTS ").Append(TableName);
        }
    }
}
