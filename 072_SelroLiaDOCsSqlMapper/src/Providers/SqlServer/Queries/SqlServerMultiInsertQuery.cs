/*
 * Builds multi-row insert SQL split into packets. Each block is made of the base class's begin,
 * output and end parts, and covers packetSize rows starting at startIndex. BuildPacketBlock writes
 * packetCount full blocks, each followed by ";", a newline and a blank line, and then one last
 * block with the rows left over.
 */
using System;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerMultiInsertQuery<TResult> : MultiInsertQuery<TResult>
    {
        public SqlServerMultiInsertQuery(Database database, string tableName) : base(database, tableName)
        {
        }

        protected override void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
        {
            BuildSqlBegin(builder);
            BuildSqlOutput(builder);
            BuildSqlEnd(builder, context, startIndex, packetSize);
        }

        protected override void BuildPacketBlock(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount, string tableName)
        {
            var startIndex = 0;
            for (var i = 0; i < packetCount; i++)
            {
                BuildBlock(builder, context, startIndex, packetSize, tableName);
                builder.Append(";" + Environment.NewLine).Append(Environment.NewLine);

                // Moves the window by one full packet, so each block starts where the previous one
                // ended.
                startIndex += packetSize;
            }

            // With rowCount 250, packetSize 100 and packetCount 2, the blocks cover rows 0–99 and
            // 100–199, then this last call covers 200 onward with 50 rows.
            BuildBlock(builder, context, startIndex, rowCount - startIndex, tableName);
        }
    }
}
