using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.StructureLog;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Предоставляет доступ к журналу событий структуры.
    /// </summary>
    public sealed class StructureLogManager : SpecialLogManager<StructureLog>
    {
        /// <summary>
        /// Создает объект <see cref="StructureLogManager"/> с указанным <paramref name="connection"/>.
        /// </summary>
        /// <param name="connection">Активное подключение к серверу.</param>
        public StructureLogManager(ServerConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// Тип данных для работы с объектом.
        /// </summary>
        protected override LogManagerType Type
        {
            get { return LogManagerType.Structure; }
        }

        /// <summary>
        /// Получает допустимые значения для каждого из важных полей журнала событий структуры.
        /// </summary>
        /// <returns>Объект, содержащий допустимые значения для полей журнала событий структуры.</returns>
        public StructureLogFilterParameters GetStructureEventFilterParameters()
        {
            return Connection.Server.GetStructureEventFilterParameters();
        }

        /// <summary>
        /// Асинхронно получает допустимые значения для каждого из важных полей журнала событий структуры.
        /// </summary>
        /// <param name="token">Токен отмены выполнения операции.</param>
        /// <returns>Объект, содержащий допустимые значения для полей журнала событий структуры.</returns>
        public ValueTask<StructureLogFilterParameters> GetStructureEventFilterParametersAsync(CancellationToken token = default)
        {
            return Connection.Server.GetStructureEventFilterParametersAsync(token);
        }

        /// <summary>
        /// Получает данные о событии журнала структуры.
        /// </summary>
        /// <param name="eventId">Номер записи журнала событий структуры.</param>
        /// <returns>Данные о событии журнала структуры.</returns>
        public StructureLogEventDescription GetStructureLogEventDetails(long eventId)
        {
            // One server round trip per call; the description text is returned without parsing.
            StructureLogEventDetails structureLogEventDetails = Connection.Server.GetStructureEventDetail(eventId);
            return new StructureLogEventDescription(eventId, structureLogEventDetails.Description);
        }

        /// <summary>
        /// Асинхронно получает данные о событии журнала структуры.
        /// </summary>
        /// <param name="eventId">Номер записи журнала событий структуры.</param>
        /// <param name="token">Токен отмены выполнения операции.</param>
        /// <returns>Данные о событии журнала структуры.</returns>
        public async Task<StructureLogEventDescription> GetStructureLogEventDetailsAsync(long eventId, CancellationToken token = default)
        {
            StructureLogEventDetails structureLogEventDetails = await Connection.Server.GetStructureEventDetailAsync(eventId, token).ConfigureAwait(false);
            return new StructureLogEventDescription(eventId, structureLogEventDetails.Description);
        }

        /// <summary>
        /// Получает данные о событиях журнала структуры.
        /// </summary>
        /// <param name="eventIds">Коллекция уникальных номеров записей журнала событий структуры.</param>
        /// <returns>Данные о событиях журнала структуры. Сортировка выполняется по событиям журнала, переданным через <paramref name="eventIds" />.</returns>
        public StructureLogEventDescription[] GetStructureLogEventDetails(long[] eventIds)
        {
            // Returns before calling the server, so null or empty input costs no round trip and
            // never yields null.
            if (eventIds.IsNullOrEmpty())
                return Array.Empty<StructureLogEventDescription>();

            StructureLogEventDetails[] structureLogEventDetails = Connection.Server.GetStructureEventDetails(eventIds);
            // Sized by the server's reply, not the request, so unknown IDs can make the result
            // shorter than eventIds.
            StructureLogEventDescription[] results = new StructureLogEventDescription[structureLogEventDetails.Length];

            for (int index = 0; index < structureLogEventDetails.Length; index++)
            {
                // The ID is taken from the reply, not from the input array, so each result keeps
                // the right event even if the server drops entries.
                results[index] = new StructureLogEventDescription(structureLogEventDetails[index].EventId, structureLogEventDetails[index].Description);
            }

            return results;
        }

        /// <summary>
        /// Асинхронно получает данные о событиях журнала структуры.
        /// </summary>
        /// <param name="eventIds">Коллекция уникальных номеров записей журнала событий структуры.</param>
        /// <param name="token">Токен отмены выполнения операции.</param>
        /// <returns>Данные о событиях журнала структуры. Сортировка выполняется по событиям журнала, переданным через <paramref name="eventIds" />.</returns>
        public async Task<StructureLogEventDescription[]> GetStructureLogEventDetailsAsync(long[] eventIds, CancellationToken token = default)
        {
            // Null or empty input returns an empty array without contacting the server.
            if (eventIds.IsNullOrEmpty())
                return Array.Empty<StructureLogEventDescription>();

            StructureLogEventDetails[] structureLogEventDetails = await Connection.Server.GetStructureEventDetailsAsync(eventIds, token).ConfigureAwait(false);
            StructureLogEventDescription[] results = new StructureLogEventDescription[structureLogEventDetails.Length];

            for (int index = 0; index < structureLogEventDetails.Length; index++)
            {
                // The event ID comes from the server reply, so results stay correctly labelled
                // whatever the order.
                results[index] = new StructureLogEventDescription(structureLogEventDetails[index].EventId, structureLogEventDetails[index].Description);
            }

            return results;
        }

        /// <summary>
        /// Получает данные о событиях журнала структуры.
        /// </summary>
        /// <param name="eventIds">Номера записей журнала событий структуры.</param>
        /// <returns>Данные о событиях журнала структуры.</returns>
        public Dictionary<long, StructureLogBaseLogDescription> GetStructureLogEventDetailObjects(long[] eventIds)
        {
            // Null or empty input yields a new empty dictionary, never null, and skips both server
            // calls.
            if (eventIds.IsNullOrEmpty())
                return new Dictionary<long, StructureLogBaseLogDescription>();

            using (Filter filter = new Filter())
            {
                // The log rows are loaded so the deserializer gets each event's metadata as well
                // as its XML text.
                filter.Terms.Add(new Logging.Search.LogTerm(Logging.Search.StructureLogFields.Id, ComparisonOperator.IsOneOf, eventIds));
                // -1 and null are passed as the remaining Load arguments, so the set of rows is
                // bounded only by the filter on eventIds.
                List<StructureLog> logList = Load(filter, -1, null);

                StructureLogEventDetails[] structureLogEventDetails = Connection.Server.GetStructureEventDetails(eventIds);
                // The capacity matches the reply size; events skipped below only leave spare
                // capacity.
                Dictionary<long, StructureLogBaseLogDescription> results = new Dictionary<long, StructureLogBaseLogDescription>(structureLogEventDetails.Length);
                StructureLogXmlDescriptionDeserializer structureLogDetailsDeserializer = new StructureLogXmlDescriptionDeserializer(Connection);

                for (int index = 0; index < structureLogEventDetails.Length; index++)
                {
                    long eventId = structureLogEventDetails[index].EventId;
                    // A linear search per detail makes this quadratic in the number of IDs; with
                    // 1000 IDs that is up to a million comparisons.
                    StructureLog log = logList.FirstOrDefault(e => e.EventId == eventId);

                    // Details with no matching log row are left out, so the dictionary can hold
                    // fewer keys than were requested.
                    if (log == null)
                        continue;

                    // The cast throws InvalidCastException if the deserializer returns a type
                    // outside this hierarchy.
                    var descriptionObject = (StructureLogBaseLogDescription)structureLogDetailsDeserializer.GetDescriptionObject(log, structureLogEventDetails[index].Description);
                    // Add throws ArgumentException if the server returns the same event ID twice.
                    results.Add(eventId, descriptionObject);                    
                }

                return results;
            }
        }

        /// <summary>
        /// Асинхронно получает данные о событиях журнала структуры.
        /// </summary>
        /// <param name="eventIds">Номера записей журнала событий структуры.</param>
        /// <param name="token">Токен отмены выполнения операции.</param>
        /// <returns>Данные о событиях журнала структуры.</returns>
        public async Task<Dictionary<long, StructureLogBaseLogDescription>> GetStructureLogEventDetailObjectsAsync(long[] eventIds, CancellationToken token = default)
        {
            // Null or empty input returns an empty dictionary without any server call.
            if (eventIds.IsNullOrEmpty())
                return new Dictionary<long, StructureLogBaseLogDescription>();

            using (Filter filter = new Filter())
            {
                filter.Terms.Add(new Logging.Search.LogTerm(Logging.Search.StructureLogFields.Id, ComparisonOperator.IsOneOf, eventIds));
                // The log rows and the details are fetched one after the other, not in parallel;
                // both observe the same token.
                List<StructureLog> logList = await LoadAsync(filter, -1, null, token).ConfigureAwait(false);

                StructureLogEventDetails[] structureLogEventDetails = await Connection.Server.GetStructureEventDetailsAsync(eventIds, token).ConfigureAwait(false);
                Dictionary<long, StructureLogBaseLogDescription> results = new Dictionary<long, StructureLogBaseLogDescription>(structureLogEventDetails.Length);
                StructureLogXmlDescriptionDeserializer structureLogDetailsDeserializer = new StructureLogXmlDescriptionDeserializer(Connection);

                for (int index = 0; index < structureLogEventDetails.Length; index++)
                {
                    long eventId = structureLogEventDetails[index].EventId;
                    // Matches each detail to its loaded row by ID; details with no matching row
                    // are skipped below.
                    StructureLog log = logList.FirstOrDefault(e => e.EventId == eventId);

                    if (log == null)
                        continue;

                    var descriptionObject = (StructureLogBaseLogDescription)structureLogDetailsDeserializer.GetDescriptionObject(log, structureLogEventDetails[index].Description);
                    // Add throws if the details reply contains a duplicate event ID.
                    results.Add(eventId, descriptionObject);
                }

                return results;
            }
        }

        internal override DataTableConverter<StructureLog> CreateConverter(CancellationToken token = default)
        {
            // The token is handed to the converter so that row conversion during LoadAsync can be
            // cancelled.
            return new StructureLogConverter(Connection, token);
        }
    }
}
