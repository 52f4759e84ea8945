/*
 * Writes a single accesses log record.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface IWriterAccessesLogRecord
    {
        void WriteLogRecord(AccessesLogRecord logRecord);
    }
}
