/*
 * Records what one data reader returned for a sub-query: table name, column and row counts, and
 * timings. Start and end are TimeSpan offsets, and Duration is stored rather than derived from
 * them.
 */
using System;

namespace SelroLia.DOCs.ServerProfiler.Common.Contracts
{
    public sealed class DbDataReaderResult
    {
        public DbDataReaderResult(string tableName, int subQueryId)
        {
            TableName = tableName;
            SubQueryId = subQueryId;
        }

        public int SubQueryId { get; set; }

        public string TableName { get; private set; }

        public TimeSpan StartTime { get; set; }

        public TimeSpan EndTime { get; set; }

        public TimeSpan Duration { get; set; }
        public TimeSpan ReadTime { get; set; }

        public int ColumnCount { get; set; }

        public int RowCount { get; set; }
    }
}
