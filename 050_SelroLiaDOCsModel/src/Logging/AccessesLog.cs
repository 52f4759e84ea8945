using System;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Класс, представляющий запись журнала "Обращения к объектам".
    /// </summary>
    public sealed class AccessesLog
    {
        /// <summary>
        /// Builds one log entry from a row of the server table; connection and table are both
        /// required.
        /// </summary>
        internal AccessesLog(ServerConnection connection, AccessesLogMapping table, int row)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            if(table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            EventId = table.GetEventId(row);
            // The raw event code is cast to the enum without range checking, so unknown codes pass
            // through as undefined values.
            EventType = (AccessesLogEventType)table.GetEventType(row);
            // Server time is converted to this machine's local time, so the same entry shows
            // different times on clients in different time zones.
            EventTime = table.GetEventTime(row).ToLocalTime();
            UserId = table.GetUserId(row);
            User = table.GetUser(row);
            Host = table.GetHost(row);
            ReferenceCaption = table.GetReferenceCaption(row);
            ReferenceGuid = table.GetReferenceGuid(row);
            ObjectId = table.GetObjectId(row);
        }

        /// <summary>
        /// Соединение с сервером. 
        /// </summary>
        public ServerConnection Connection { get; }

        /// <summary>
        /// Идентификатор записи в журнале.
        /// </summary>
        public long EventId { get; }

        /// <summary>
        /// Тип события журнала.
        /// </summary>
        public AccessesLogEventType EventType { get; }

        /// <summary>
        /// Время события журнала (время события журнала в локальном времени данного компьютера).
        /// </summary>
        public DateTime EventTime { get; }

        /// <summary>
        /// Целочисленный идентификатор пользователя, который совершил событие.
        /// </summary>
        public int UserId { get; }

        /// <summary>
        /// Имя пользователя, который совершил событие.
        /// </summary>
        public string User { get; }

        /// <summary>
        /// Компьютер, с которого пользователь совершил событие.
        /// </summary>
        public string Host { get; }

        /// <summary>
        /// Имя справочника, в котором была совершена работа с объектом.
        /// </summary>
        public string ReferenceCaption { get; }

        /// <summary>
        /// GUID справочника, в котором была совершена работа с объектом.
        /// </summary>
        public Guid ReferenceGuid { get; }

        /// <summary>
        /// Код объекта, с которым была совершена работа.
        /// </summary>
        public int ObjectId { get; }
    }
}
