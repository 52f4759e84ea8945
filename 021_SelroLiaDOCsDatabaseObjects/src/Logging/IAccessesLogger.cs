/*
 * Logs an access event by user, host and reference Guid. objectId is nullable, so an event may
 * carry no object.
 */
using SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public interface IAccessesLogger
    {
        void LogEvent(AccessesLogEventType eventType, int userId, int hostId, System.Guid referenceId, int? objectId);
    }
}
