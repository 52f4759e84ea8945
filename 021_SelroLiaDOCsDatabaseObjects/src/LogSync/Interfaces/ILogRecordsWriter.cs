namespace SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces
{
    /// <summary>
    /// Writes event log records until Close is called.
    /// </summary>
    internal interface ILogRecordsWriter
    {
        void WriteLogRecord(EventLogRecord logRecord);
        void Close();
    }
}
