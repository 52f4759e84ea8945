/*
 * Writes a single stages log record.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface IWriterStagesLogRecord
    {
        void WriteLogRecord(StagesLogRecord logRecord);
    }
}
