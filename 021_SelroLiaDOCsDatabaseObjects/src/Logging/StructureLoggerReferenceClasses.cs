/*
 * Writes structure-log events about reference classes being created, updated or deleted. Each
 * method passes the context, the owning reference and the class description to the matching
 * builder. The resulting typed record is then written through a new WriterStructureLogRecord, with
 * no enabled check and no skipping of empty records.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class StructureLoggerReferenceClasses : IStructureLoggerReferenceClasses
    {
        public void LogEventCreateReferenceClass(StructureLogContext context, StructureLogReference logReference, StructureLogReferenceClass referenceClass)
        {
            LogRecordCreateReferenceClass logRecord = BuilderStructureLogCreateReferenceClass.Build(context, logReference, referenceClass);

            // A fresh writer is created per event, as in the other structure loggers.
            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventUpdateReferenceClass(StructureLogContext context, StructureLogReference logReference, StructureLogReferenceClass previousReferenceClass, StructureLogReferenceClass referenceClass)
        {
            // The previous class goes to the builder before the new one. Unlike reference updates,
            // the result is written even if nothing changed.
            LogRecordUpdateReferenceClass logRecord = BuilderStructureLogUpdateReferenceClass.Build(context, logReference, previousReferenceClass, referenceClass);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventDeleteReferenceClass(StructureLogContext context, StructureLogReference logReference, StructureLogReferenceClass referenceClass)
        {
            // Deletion passes only the removed class's description alongside its reference.
            LogRecordDeleteReferenceClass logRecord = BuilderStructureLogDeleteReferenceClass.Build(context, logReference, referenceClass);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }
    }
}
