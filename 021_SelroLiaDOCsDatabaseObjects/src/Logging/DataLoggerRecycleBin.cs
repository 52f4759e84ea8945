/*
 * Logs recycle-bin events for batches of ReferenceDataObjects: moving in, permanent deletion and
 * restoring. Each method does nothing for null input, groups items by the parameter group's
 * LogDataTableName, builds one record per item with an event-specific builder, and writes each
 * table's records through one WriterDataLogRecord. LogData is not consulted.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.DatabaseObjects.Logging;

internal class DataLoggerRecycleBin : IDataLoggerRecycleBin
{
    public void LogEventMoveToRecycleBin(IEnumerable<(DataLogContext context, Data.ReferenceDataObject referenceObject)> movedObjects)
    {
        if (movedObjects is null)
            return;

        // Example: items on tables T1, T2, T1 produce two writes, with T1 receiving two move
        // records.
        foreach (var groups in movedObjects.GroupBy(o => o.context.ParameterGroup.LogDataTableName))
        {
            var logRecords = new List<LogRecordBaseData>(groups.Count());

            foreach (var deleted in groups)
                logRecords.Add(Builders.DataLog.BuilderDataLogMoveToRecycleBin.Build(deleted.context, deleted.referenceObject));

            WriterDataLogRecord writer = new(groups.Key);
            writer.WriteLogRecords(logRecords);
        }
    }

    public void LogEventDeleteFromRecycleBin(IEnumerable<(DataLogContext context, Data.ReferenceDataObject referenceObject)> deletedObjects)
    {
        if (deletedObjects is null)
            return;

        // Permanent removal uses BuilderDataLogDeleteFromRecycleBin, grouped the same way.
        foreach (var groups in deletedObjects.GroupBy(o => o.context.ParameterGroup.LogDataTableName))
        {
            var logRecords = new List<LogRecordBaseData>(groups.Count());

            foreach (var deleted in groups)
                logRecords.Add(Builders.DataLog.BuilderDataLogDeleteFromRecycleBin.Build(deleted.context, deleted.referenceObject));

            WriterDataLogRecord writer = new(groups.Key);
            writer.WriteLogRecords(logRecords);
        }
    }

    public void RestoreFromRecycleBin(IEnumerable<(DataLogContext context, Data.ReferenceDataObject referenceObject)> restoredObjects)
    {
        if (restoredObjects is null)
            return;

        // Restore writes only a restore record per object, with no add, link or signature records.
        foreach (var groups in restoredObjects.GroupBy(o => o.context.ParameterGroup.LogDataTableName))
        {
            var logRecords = new List<LogRecordBaseData>(groups.Count());

            foreach (var restored in groups)
                logRecords.Add(Builders.DataLog.BuilderDataLogRestoreFromRecycleBin.Build(restored.context, restored.referenceObject));

            WriterDataLogRecord writer = new(groups.Key);
            writer.WriteLogRecords(logRecords);
        }
    }
}
