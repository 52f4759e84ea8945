/*
 * Builds a single Oracle INSERT ALL statement with one INTO ... VALUES clause per row. It ends
 * with SELECT n FROM DUAL, the subquery Oracle requires after a multi-table insert. The number of
 * rows is taken from the first field's RowCount, and each field is read by the same row index. All
 * rows are written by BuildPackets, while the block hooks write nothing.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
    internal sealed class OracleMultiInsertQuery<TResult> : MultiInsertQuery<TResult>
    {
        public OracleMultiInsertQuery(Database database, string tableName) : base(database, tableName)
        {
        }

        protected override void BuildPackets(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount)
        {
            AppendQueryName(builder);

            // count is the last row index. For example, RowCount 3 gives count 2, so the loop runs
            // for i = 0, 1, 2.
            int count = _fields[0].RowCount - 1;

            builder.AppendLine("INSERT ALL");
            for (int i = 0; i <= count; ++i)
            {
                builder.Append("INTO ").Append(TableName).Append(" (");
                QueryConstructor.BuildFields(builder, _fields, f => f.Name);
                builder.Append("\r\n)\r\nVALUES (");
                // Byte-array fields are escaped with the SqlContext as well as the row index,
                // while other fields take only the index.
                QueryConstructor.BuildFields(builder, _fields, f =>
                {
                    return f is ByteArrayMultiValueField
                        ? f.GetEscapedString(Database, context, i)
                        : f.GetEscapedString(Database, i);
                });
                builder.Append("\r\n)\r\n");
            }

            // The selected value only fills the required subquery. Three rows give SELECT 3 FROM
            // DUAL.
            builder.Append(string.Format("SELECT {0} FROM DUAL", count + 1));
        }

        /// <summary>
        /// Left empty, because BuildPackets produces the whole statement.
        /// </summary>
        protected override void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
        {
        }

        protected override void BuildPacketBlock(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount, string tableName)
        {
        }
    }
}
