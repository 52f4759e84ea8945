/*
 * Writes data log records one at a time or as a read-only list.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface IWriterDataLogRecord
    {
        void WriteLogRecord(LogRecordBaseData logRecord);
        void WriteLogRecords(IReadOnlyList<LogRecordBaseData> logRecords);
    }
}
