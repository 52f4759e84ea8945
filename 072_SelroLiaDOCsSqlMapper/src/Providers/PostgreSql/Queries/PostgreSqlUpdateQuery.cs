/*
 * Writes a single-table PostgreSQL UPDATE: the schema-qualified table name, a SET list giving each
 * field its escaped value, then the shared WHERE block.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
    sealed class PostgreSqlUpdateQuery : UpdateQuery
    {
        public PostgreSqlUpdateQuery(Database database, string tableName) : base(database, tableName)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            AppendQueryName(builder);

            builder.Append("UPDATE ").Append(Database.Naming.GetNameWithSchema(TableName)).Append("\r\n    SET ");

            // Values are escaped inline through the database and context rather than written as
            // parameters.
            builder.BuildFields(_fields, f => builder.Append(f.Name).Append(" = ").Append(f.GetEscapedString(Database, context)));

            BuildWhereBlock(builder, context);
        }
    }
}
