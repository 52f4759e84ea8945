/*
 * Writes structure-log events about references. They cover create, update, delete, enable and
 * disable, parameter groups, link references and access settings. Every method builds a record
 * with the matching builder from the context and the StructureLogReference, then writes it through
 * a new WriterStructureLogRecord. Only the update path can skip writing, when the builder marks
 * its record as empty; the others write whatever their builder returns.
 */
using System.Collections.Generic;
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class StructureLoggerReference : IStructureLoggerReference
    {
        public void LogEventCreateReference(StructureLogContext context, StructureLogReference logReference)
        {
            LogRecordCreateReference logRecord = BuilderStructureLogCreateReference.Build(context, logReference);

            // A new writer per event; writers are never shared or reused between calls in this
            // class.
            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventUpdateReference(StructureLogContext context, StructureLogReference previousLogReference, StructureLogReference logReference)
        {
            // The builder receives the previous reference before the current one, in this method's
            // parameter order.
            LogRecordUpdateReference logRecord = BuilderStructureLogUpdateReference.Build(context, previousLogReference, logReference);
            // When the builder reports IsEmpty, the method returns without creating a writer, so
            // no entry is stored for that update.
            if (logRecord.IsEmpty) { return; }

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventDeleteReference(StructureLogContext context, StructureLogReference logReference)
        {
            // Deletion logs the reference as passed in; unlike update, there is no emptiness
            // check.
            LogRecordDeleteReference logRecord = BuilderStructureLogDeleteReference.Build(context, logReference);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventEnableReference(StructureLogContext context, StructureLogReference logReference)
        {
            // Enable and disable differ only in their builder and record type; both take just the
            // context and the reference.
            LogRecordEnableReference logRecord = BuilderStructureLogEnableReference.Build(context, logReference);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventDisableReference(StructureLogContext context, StructureLogReference logReference)
        {
            LogRecordDisableReference logRecord = BuilderStructureLogDisableReference.Build(context, logReference);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventCreateParameterGroup(StructureLogContext context, StructureLogReference logReference)
        {
            // Parameter-group events use the same StructureLogReference argument as plain
            // references. The builder yields a LogRecordCreateGroupReference.
            LogRecordCreateGroupReference logRecord = BuilderStructureLogCreateParameterGroup.Build(context, logReference);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventDeleteParameterGroup(StructureLogContext context, StructureLogReference logReference)
        {
            // The matching delete event yields a LogRecordDeleteGroupReference from the same kind
            // of input.
            LogRecordDeleteGroupReference logRecord = BuilderStructureLogDeleteParameterGroup.Build(context, logReference);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventCreateLinkReference(StructureLogContext context, StructureLogReference logReference)
        {
            // Link-reference creation and deletion follow the same two-step pattern, each with its
            // own builder and record type.
            LogRecordCreateLinkReference logRecord = BuilderStructureLogCreateLinkReference.Build(context, logReference);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventDeleteLinkReference(StructureLogContext context, StructureLogReference logReference)
        {
            LogRecordDeleteLinkReference logRecord = BuilderStructureLogDeleteLinkReference.Build(context, logReference);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }

        public void LogEventSetAccesToReference(StructureLogContext context, StructureLogReference logReference, IReadOnlyCollection<AccessObjectXmlDescription> accessObjects)
        {
            // The access collection goes to the builder unchanged. This method neither copies it
            // nor tests it for emptiness, and it writes whatever record comes back.
            LogRecordSetAccessToReference logRecord = BuilderStructureLogSetAccessToReference.Build(context, logReference, accessObjects);

            WriterStructureLogRecord writer = new WriterStructureLogRecord();
            writer.WriteLogRecord(logRecord);
        }
    }
}
