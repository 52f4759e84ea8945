/*
 * Builds one accesses-log record from the event type, user, host, reference id and optional object
 * id, then writes it through a writer that is created for this one call and not kept.
 */
using System;
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.AccessesLog;
using ClientAccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;
namespace SelroLia.DOCs.DatabaseObjects.Logging;

internal class AccessesLogger : IAccessesLogger
{
    public void LogEvent(ClientAccessesLog.AccessesLogEventType eventType,
            int userId,
            int hostId,
            Guid referenceId,
            int? objectId)
    {
        AccessesLogRecord logRecord =
            BuilderAccessesLogRecord.Build(eventType, userId, hostId, referenceId, objectId);

        WriterAccessesLogRecord writer = new();
        writer.WriteLogRecord(logRecord);
    }
}
