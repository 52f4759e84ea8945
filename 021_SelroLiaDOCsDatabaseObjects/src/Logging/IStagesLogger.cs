/*
 * Logs a stage event. Stage and scheme ids are nullable, and names are passed as strings.
 */
using SelroLia.DOCs.Data.Logging.StagesLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public interface IStagesLogger
    {
        void LogEvent(StagesLogEventType eventType, int userId, int hostId, int? stageId, int? schemeId, string stageName, string schemeName);
    }
}
