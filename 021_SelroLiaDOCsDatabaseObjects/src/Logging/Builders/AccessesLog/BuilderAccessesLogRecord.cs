using System;

using SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.AccessesLog
{
    /// <summary>
    /// Фабрика записей в журнале обращения.
    /// </summary>
    internal class BuilderAccessesLogRecord
    {
        /// <summary>
        /// Построить запись.
        /// </summary>
        /// <param name="eventType">Тип события.</param>
        /// <param name="userId">Id пользователя.</param>
        /// <param name="hostId">Id компьютера.</param>
        /// <param name="referenceId">Id справочника.</param>
        /// <param name="objectId">Id объекта.</param>
        public static AccessesLogRecord Build(AccessesLogEventType eventType, int userId, int hostId, Guid referenceId, int? objectId)
        {
            // objectId is null when the event concerns the whole reference rather than one object.
            return new AccessesLogRecord(eventType, userId, hostId, referenceId, objectId);
        }
    }
}
