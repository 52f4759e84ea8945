/*
 * Writes a single structure log record.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface IWriterStructureLogRecord
    {
        void WriteLogRecord(Objects.StructureLog.LogRecordBaseStructure logRecord);
    }
}
