/*
 * Builds one PostgreSQL UPDATE ... FROM statement that changes many rows at once. The base packet
 * logic writes the rows as a derived table aliased DataAlias, the SET list copies each column from
 * it, and the WHERE condition from PrepareFields matches those rows to the target alias.
 * BuildBlock renders a block of rows as a typed VALUES list with named columns.
 */
using System.Linq;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
    sealed class PostgreSqlMultiUpdateQuery : MultiUpdateQuery
    {
        public PostgreSqlMultiUpdateQuery(Database database, string tableName) : base(database, tableName)
        {
        }

        protected override void BuildPackets(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount)
        {
            // In each SET pair the Value is the target column and the Key is the source column
            // read from DataAlias.
            var (updateFields, where) = PrepareFields(Alias);

            AppendQueryName(builder);

            builder.Append("UPDATE ").Append(TableName).Append(' ').Append(Alias).Append("\r\n    SET ");

            builder.BuildFields(updateFields, pair =>
            {
                builder.Append(pair.Value).Append(" = ").Append(DataAlias).Append('.').Append(pair.Key);
            });
            builder.Append("\r\nFROM (\r\n    ");

            // The base writes the row packets here, inside the FROM parentheses.
            base.BuildPackets(builder, context, packetSize, packetCount, rowCount);
            builder.Append("\r\n) AS ").Append(DataAlias);

            BuildWhereBlock(builder, context, where);
        }

        protected override void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
        {
            builder.Append("SELECT * FROM (\r\n");
            QueryParts.BuildValuesWithType(builder, Database, _fields, startIndex, packetSize);
            // The column list after the alias names the VALUES columns, so the SET clause can
            // refer to them by field name.
            builder.Append("\r\n) AS ").Append(tableName).Append(" (");
            builder.BuildFields(_fields, field => field.Name);
            builder.Append(')');
        }
    }
}
