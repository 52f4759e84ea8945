using System;
using SelroLia.DOCs.Data.Logging.StructureLog;
using SelroLia.DOCs.Model.Internal.Loaders;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Запись журнала событий структуры.
    /// </summary>
    public sealed class StructureLog
    {
        internal StructureLog(ServerConnection connection, StructureLogMapping table, Int32 row)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));

            if (table == null)
                throw new ArgumentNullException(nameof(table));

            // Every field is read from the same row, so a record always describes a single log
            // entry.
            EventId = table.GetEventId(row);
            // The raw value is cast without validation, so values outside the enum are kept as
            // unnamed members.
            EventType = (StructureLogEventType)table.GetEventType(row);
            // Converted to local time once, so EventTime is in the client's zone, not the
            // server's.
            EventTime = table.GetEventTime(row).ToLocalTime();
            User = table.GetUser(row);
            UserId = table.GetUserId(row);
            Host = table.GetHost(row);
            ReferenceCaption = table.GetReferenceCaption(row);
            ReferenceGuid = table.GetReferenceGuid(row);
        }

        /// <summary>
        /// Объект, через который была совершена загрузка данных.
        /// </summary>
        public ServerConnection Connection { get; }

        /// <summary>
        /// Уникальный идентификатор записи журнала событий.
        /// </summary>
        public Int64 EventId { get; }

        /// <summary>
        /// Тип события.
        /// </summary>
        public StructureLogEventType EventType { get; }

        /// <summary>
        /// Время события.
        /// </summary>
        public DateTime EventTime { get; }

        /// <summary>
        /// Пользователь, совершивший событие.
        /// </summary>
        public String User { get; }

        /// <summary>
        /// Уникальный идентификатор пользователя, совершившего событие.
        /// </summary>
        public Int32 UserId { get; }

        /// <summary>
        /// Имя компьютера, на котором было совершено событие.
        /// </summary>
        public String Host { get; }

        /// <summary>
        /// Наименование объекта, с которым было совершено событие.
        /// </summary>
        public String ReferenceCaption { get; }

        /// <summary>
        /// Уникальный идентификатор объекта, с которым был совершено событие.
        /// </summary>
        public Guid ReferenceGuid { get; }
    }
}
