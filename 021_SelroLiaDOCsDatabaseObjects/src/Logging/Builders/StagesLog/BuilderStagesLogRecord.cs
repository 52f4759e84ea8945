/*
 * Creates a stages-log record from an event type, user, host and stage details without keeping any
 * state.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog;
using EventType = SelroLia.DOCs.Data.Logging.StagesLog.StagesLogEventType;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StagesLog
{
    internal static class BuilderStagesLogRecord
    {
        #region Методы

        public static StagesLogRecord Build(EventType eventType, int userId, int hostId, int? stageId, int? schemeStageId, string stageName, string schemeName)
        {
            // Stage ids may be null and are passed on as given; the event type becomes its integer
            // value.
            var logRecord = new StagesLogRecord((int)eventType, userId, hostId, stageId, schemeStageId, stageName, schemeName);
            return logRecord;
        }

        #endregion Методы
    }
}
