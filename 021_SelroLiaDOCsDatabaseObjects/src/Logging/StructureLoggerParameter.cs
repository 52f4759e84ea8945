/*
 * Writes structure-log events about a reference's parameters being created, updated or deleted.
 * Each method builds a typed record from the context, the reference and the parameter data, then
 * writes it with a new WriterStructureLogRecord. Unlike the signature methods of the data log,
 * nothing here checks whether logging is enabled before writing.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class StructureLoggerParameter : IStructureLoggerParameter
    {
        public void LogEventCreateReferenceParameter(StructureLogContext context, StructureLogReference logReference, StructureLogParameter parameter)
        {
            LogRecordCreateReferenceParameter logRecord = BuilderStructureLogCreateReferenceParameter.Build(context, logReference, parameter);

            // A fresh writer is made for every event, so no writer state carries over between
            // calls.
            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventUpdateReferenceParameter(StructureLogContext context, StructureLogReference logReference, StructureLogParameter prevParameter, StructureLogParameter parameter)
        {
            // The previous parameter goes to the builder before the new one, matching this
            // method's parameter order.
            LogRecordUpdateReferenceParameter logRecord = BuilderStructureLogUpdateReferenceParameter.Build(context, logReference, prevParameter, parameter);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventDeleteReferenceParameter(StructureLogContext context, StructureLogReference logReference, StructureLogParameter parameter)
        {
            // Deletion passes only the removed parameter's description; no previous/new pair is
            // involved.
            LogRecordDeleteReferenceParameter logRecord = BuilderStructureLogDeleteReferenceParameter.Build(context, logReference, parameter);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }
    }
}
