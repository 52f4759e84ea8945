/*
 * Writes data-log records for access changes on reference objects: clearing access, setting access
 * and changing owner. Clearing and setting each build one record and write it to the log table of
 * the context's parameter group, and only when that group has LogData enabled. Changing owner
 * takes many objects, groups them by log table, and writes one batch of records per table, all
 * naming the same new owner.
 */
using System.Collections.Generic;
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog.Access;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;
using SelroLia.DOCs.Database;
using System.Linq;

namespace SelroLia.DOCs.DatabaseObjects.Logging;

internal class DataLoggerObjectAccess : IDataLoggerObjectAccess
{
    public void LogEventClearAccess(DataLogContext context, ReferenceObjectDescription referenceObject)
    {
        // If data logging is turned off for this parameter group, nothing is built or written.
        if (!context.ParameterGroup.LogData)
        {
            return;
        }

        LogRecordClearObjectAccess logRecord = BuilderDataLogClearObjectAccess.Build(context, referenceObject);
        WriterDataLogRecord logWriter = new(context.ParameterGroup.LogDataTableName);
        logWriter.WriteLogRecord(logRecord);
    }

    public void LogEventSetReferenceObjectAccess(DataLogContext context, ReferenceObjectDescription referenceObject,
        IReadOnlyCollection<AccessObjectXmlDescription> accessObjects)
    {
        if (!context.ParameterGroup.LogData)
        {
            return;
        }

        // The whole set of access entries goes into a single record, not one record per entry.
        LogRecordSetObjectAccess logRecord = BuilderDataLogSetObjectAccess.Build(context, referenceObject, accessObjects);
        WriterDataLogRecord logWriter = new(context.ParameterGroup.LogDataTableName);
        logWriter.WriteLogRecord(logRecord);
    }

    public void LogEventChangeOwner(IEnumerable<(DataLogContext context, ReferenceObjectDescription referenceObject)> referenceObjects, LogUser owner)
    {
        // If either the sequence or the owner is null, the method logs nothing. An empty sequence
        // produces no groups and no writes.
        if (referenceObjects == null || owner == null)
        {
            return;
        }

        // Grouping by table name means each distinct log table gets one writer and one batched
        // write.
        var referenceObjectsByLogTable = referenceObjects.GroupBy(o => o.context.ParameterGroup.LogDataTableName);

        foreach (var referenceByTable in referenceObjectsByLogTable)
        {
            List<LogRecordBaseData> logRecords = new(referenceByTable.Count());
            foreach ((DataLogContext context, ReferenceObjectDescription referenceObject) referenceWithContext in referenceByTable)
            {
                logRecords.Add(BuilderDataLogChangeOwner.Build(referenceWithContext.context,
                    referenceWithContext.referenceObject, owner));
            }

            WriterDataLogRecord logWriter = new(referenceByTable.Key);
            logWriter.WriteLogRecords(logRecords);
        }
    }
}
