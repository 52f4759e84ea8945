/*
 * Emits CREATE SCHEMA for SQL Server, with an AUTHORIZATION clause that names the configured user
 * when one is set.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerCreateSchemaQuery : CreateSchemaQuery
    {
        public SqlServerCreateSchemaQuery(Database database, string schemaName)
            : base(database, schemaName)
        {
        }

        internal override void BuildSql(
            StringBuilder builder,
            SqlContext context)
        {
            builder.Append("CREATE SCHEMA ")
                .Append(SchemaName);

            // With a null or empty UserName, the statement ends right after the schema name.
            if (!string.IsNullOrEmpty(Database.Parameters.UserName))
            {
                builder.Append(" AUTHORIZATION ")
                    .Append(Database.Parameters.UserName);
            }
        }
    }
}
