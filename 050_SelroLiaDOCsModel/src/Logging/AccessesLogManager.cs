using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Internal.Loaders.Logging;
using SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Менеджер журнала "Обращения к объектам" системы. Позволяет определить фильтры, установить фильтры, получить записи журнала согласно определённым фильтрам.
    /// Также позволяет записать требуемое событие.
    /// </summary>
    public sealed class AccessesLogManager : SpecialLogManager<AccessesLog>
    {
        /// <summary>
        /// All reads and writes go through the given connection's server proxy.
        /// </summary>
        public AccessesLogManager(ServerConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// Selects which server log this manager's shared filtering and loading in
        /// SpecialLogManager work with.
        /// </summary>
        protected override LogManagerType Type => LogManagerType.Access;

        /// <summary>
        /// Получить список доступных фильтров по типу и времени события.
        /// </summary>
        /// <returns>Список доступных значений фильтрации.</returns>
        public AccessesLogFilterParameters GetAccessesEventFilterParameters()
        {
            // Filter values come from the server on each call and are not cached here.
            return Connection.Server.GetAccessesEventFilterParameters();
        }

        /// <summary>
        /// Получить список доступных фильтров по типу и времени события.
        /// </summary>
        /// <returns>Список доступных значений фильтрации.</returns>
        public ValueTask<AccessesLogFilterParameters> GetAccessesEventFilterParametersAsync(CancellationToken token = default)
        {
            return Connection.Server.GetAccessesEventFilterParametersAsync(token);
        }

        /// <summary>
        /// Записать событие в журнал "Обращения к объектам".
        /// </summary>
        /// <param name="eventType">Тип события, которое необходимо записать в журнал.</param>
        /// <param name="referenceId">Код справочника, в котором была совершена работа с объектом.</param>
        /// <param name="objectId">Код объекта, с которым была совершена работа.</param>
        public void WriteLogEvent(AccessesLogEventType eventType, Guid referenceId, int objectId)
        {
            // The event is recorded by the server under the connection's user, so the caller
            // passes only the event, the reference and the object.
            Connection.Server.WriteAccessesEvent(eventType, referenceId, objectId);
        }

        /// <summary>
        /// Записать событие в журнал "Обращения к объектам".
        /// </summary>
        /// <param name="eventType">Тип события, которое необходимо записать в журнал.</param>
        /// <param name="referenceId">Код справочника, в котором была совершена работа с объектом.</param>
        /// <param name="objectId">Код объекта, с которым была совершена работа.</param>
        public ValueTask WriteLogEventAsync(AccessesLogEventType eventType, Guid referenceId, int objectId, CancellationToken token = default)
        {
            return Connection.Server.WriteAccessesEventAsync(eventType, referenceId, objectId, token);
        }

        /// <summary>
        /// Each load gets a fresh converter carrying the cancellation token, which turns server
        /// rows into AccessesLog records.
        /// </summary>
        internal override DataTableConverter<AccessesLog> CreateConverter(CancellationToken token = default) => new AccessesLogConverter(Connection, token);
    }
}
