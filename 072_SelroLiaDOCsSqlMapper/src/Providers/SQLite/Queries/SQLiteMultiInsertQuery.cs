/*
 * Splits a multi-row INSERT into several SQLite INSERT statements, each holding up to a packet
 * size of rows and separated by a semicolon and a blank line. Each block writes the base start
 * part, the rows in its range and the returning part.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal sealed class SQLiteMultiInsertQuery<TResult> : MultiInsertQuery<TResult>
    {
        #region Конструкторы

        public SQLiteMultiInsertQuery(Database database, string tableName) : base(database, tableName) { }

        #endregion

        #region Защищенные методы

        // -------------------------------------------------------------------------------------------------------------
        protected override void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
        {
            // The order is statement start, then packetSize rows beginning at startIndex, then the
            // returning part.
            BuildSqlBegin(builder);
            BuildSqlEnd(builder, context, startIndex, packetSize);
            BuildSqlReturning(builder);
        }
        protected override void BuildPacketBlock(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount, string tableName)
        {
            // Full packets are written first, each followed by ";" and a blank line, and the
            // remaining rows go into one final block. For example, packetSize 100, packetCount 2
            // and rowCount 250 give blocks starting at rows 0, 100 and 200, with 50 rows in the
            // last.
            var startIndex = 0;

            for (var i = 0; i < packetCount; i++)
            {
                BuildBlock(builder, context, startIndex, packetSize, tableName);
                builder.Append(";\r\n\r\n");

                startIndex += packetSize;
            }

            BuildBlock(builder, context, startIndex, rowCount - startIndex, tableName);
        }
        #endregion
    }
}
