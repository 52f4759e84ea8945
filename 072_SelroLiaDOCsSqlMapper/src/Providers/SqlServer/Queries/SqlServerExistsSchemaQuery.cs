/*
 * Counts the sys.schemas rows whose name matches the schema, which gives 1 when the schema exists
 * and 0 when it does not.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerExistsSchemaQuery : ExistsSchemaQuery
    {
        public SqlServerExistsSchemaQuery(Database database, string schemaName)
            : base(database, schemaName)
        {
        }

        internal override void BuildSql(
            StringBuilder builder,
            SqlContext context)
        {
            // The name is compared as a string literal against sys.schemas, so the clear form from
            // Naming is used rather than SchemaName as written.
            string value = Database.Naming.GetClearName(SchemaName);

            builder.Append("SELECT COUNT(1) " +
                           "FROM sys.schemas " +
                           "WHERE name = '")
                .Append(value)
                .Append('\'');
        }
    }
}
