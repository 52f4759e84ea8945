/*
 * Writes a single session log record.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface IWriterSessionLogRecord
    {
        void WriteLogRecord(SessionLogRecord logRecord);
    }
}
