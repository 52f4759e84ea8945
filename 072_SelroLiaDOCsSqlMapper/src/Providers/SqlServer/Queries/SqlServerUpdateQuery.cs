/*
 * Builds SQL Server UPDATE statements: the query name, the schema-qualified table, a SET list of
 * name = value pairs, and then the WHERE block.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerUpdateQuery : UpdateQuery
    {
        public SqlServerUpdateQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(
            StringBuilder builder,
            SqlContext context)
        {
            AppendQueryName(builder);

            // Unlike the DELETE query, this one passes the table name through GetNameWithSchema.
            builder.Append("UPDATE ")
                .Append(Database.Naming.GetNameWithSchema(TableName))
                .Append("\r\n    SET ");

            QueryConstructor.BuildFields<ValueField>(
                builder,
                _fields,
                f => {
                    // Values are written inline as escaped text from GetEscapedString, using the
                    // database and the context.
                    builder.Append(f.Name)
                        .Append(" = ")
                        .Append(f.GetEscapedString(Database, context));
                }
            );

            BuildWhereBlock(builder, context);
        }
    }
}
