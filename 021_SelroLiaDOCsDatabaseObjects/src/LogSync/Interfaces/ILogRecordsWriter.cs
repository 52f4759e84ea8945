/*
 * Disposable sink for event log records, with an explicit Close.
 */
namespace SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces
{
    internal interface ILogRecordsWriter : System.IDisposable
    {
        void WriteLogRecord(EventLogRecord logRecord);
        void Close();
    }
}
