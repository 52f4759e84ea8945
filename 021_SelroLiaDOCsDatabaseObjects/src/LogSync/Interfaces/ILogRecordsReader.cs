/*
 * Reader that advances one record at a time and exposes the current event log record.
 */
namespace SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces
{
    internal interface ILogRecordsReader
    {
        bool ReadNextRecord();
        EventLogRecord LogRecord { get; }
    }
}
