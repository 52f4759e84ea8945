using SelroLia.DOCs.Data.Logging.StagesLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.StagesLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Предоставляет методы для записи событий связанных со стадиями в журнал событий.
    /// </summary>
    public class StagesLogger : IStagesLogger
    {
        /// <summary>
        /// Записывает событие в журнал событий.
        /// </summary>
        /// <param name="eventType">Тип события</param>
        /// <param name="userId">Id пользователя, от имени которого производилась операция.</param>
        /// <param name="hostId">Id компьютера или сервера, с которого производилась операция.</param>
        /// <param name="stageId">Id стадии.</param>
        /// <param name="schemeId">Id схемы стадий.</param>
        /// <param name="stageName">Название стадии.</param>
        /// <param name="schemeName">Название схемы стадий.</param>
        public void LogEvent(StagesLogEventType eventType, int userId, int hostId, int? stageId, int? schemeId, string stageName, string schemeName)
        {
            // Stage and scheme ids may be null; they are passed on to the builder unchanged.
            StagesLogRecord logRecord = BuilderStagesLogRecord.Build(eventType, userId, hostId, stageId, schemeId, stageName, schemeName);

            // A new writer per event; no writer state is shared between calls.
            WriterStagesLogRecord writer = new WriterStagesLogRecord();
            writer.WriteLogRecord(logRecord);
        }
    }
}
