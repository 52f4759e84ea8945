using System;

using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.UpdatesLog;
using SelroLia.DOCs.Model.Internal.Loaders;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Read-only row of the database update history, filled from a mapping table at a given row
    /// index.
    /// </summary>
    public sealed class UpdatesLog
    {
        internal UpdatesLog(ServerConnection connection, UpdatesLogMapping table, Int32 row)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            // Connection is checked before table, so when both are null the error names the
            // connection.
            if (table == null)
                throw new ArgumentNullException(nameof(table));

            Id = table.GetId(row);
            // Raw integers are cast straight to enums; unknown codes are kept as undefined enum
            // values, with no exception.
            EventType = (UpdatesLogEventType)table.GetEventType(row);
            // Stored times are converted to local time, so EventTime depends on the machine's time
            // zone.
            EventTime = table.GetEventTime(row).ToLocalTime();
            AppVersion = table.GetAppVersion(row);
            PrevDbVersion = table.GetPrevDbVersion(row);
            DbVersion = table.GetDbVersion(row);
            ContractVersion = table.GetContractVersion(row);
            Comment = table.GetComment(row);
            Result = (UpdatesLogEventResult)table.GetResult(row);
        }

        /// <summary>
        /// Соединение с сервером, которое использовалось для получения данных.
        /// </summary>
        public ServerConnection Connection { get; }
        /// <summary>
        /// Идентификатор записи.
        /// </summary>
        public Int32 Id { get; }
        /// <summary>
        /// Тип события.
        /// </summary>
        public UpdatesLogEventType EventType { get; }
        /// <summary>
        /// Дата и время наступления события.
        /// </summary>
        public DateTime EventTime { get; }
        /// <summary>
        /// Версия приложения.
        /// </summary>
        public String AppVersion { get; }
        /// <summary>
        /// Версия предыдущего обновления.
        /// </summary>
        public String PrevDbVersion { get; }
        /// <summary>
        /// Версия БД.
        /// </summary>
        public String DbVersion { get; }
        /// <summary>
        /// Версия контракта.
        /// </summary>
        public String ContractVersion { get; }
        /// <summary>
        /// Комментарий.
        /// </summary>
        public String Comment { get; }
        /// <summary>
        /// Результат события.
        /// </summary>
        public UpdatesLogEventResult Result { get; }
    }
}
