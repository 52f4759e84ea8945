using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Специализированный менеджер журнала событий.
/// </summary>
public sealed class SessionsLogManager : SpecialLogManager<SessionsLog>
{
    /// <summary>
    /// Конструктор объекта специализированного менеджера журнала событий.
    /// </summary>
    /// <param name="connection">Подключение к серверу.</param>
    public SessionsLogManager(ServerConnection connection)
        : base(connection)
    {
    }

    /// <inheritdoc cref="SpecialLogManager.Type"/>
    protected override LogManagerType Type => LogManagerType.Session;

    /// <summary>
    /// Получить параметры фильтра для журнала событий.
    /// </summary>
    /// <returns></returns>
    public SessionLogFilterParameters GetSessionEventFilterParameters()
    {
        // The filter parameters come straight from the server; nothing is cached here.
        return Connection.Server.GetSessionEventFilterParameters();
    }

    /// <summary>
    /// Получить параметры фильтра для журнала событий.
    /// </summary>
    public ValueTask<SessionLogFilterParameters> GetSessionEventFilterParametersAsync(CancellationToken token = default)
    {
        return Connection.Server.GetSessionEventFilterParametersAsync(token);
    }

    /// <inheritdoc cref="GetSessionLogEventDetails(long[])"/>
    public SessionsLogEventDescription GetSessionLogEventDetails(long eventId)
    {
        // Only the raw description text is kept. Turning it into a typed object needs the event
        // type; see GetSessionLogEventDetailObjects.
        SessionLogEventDetails details = Connection.Server.GetSessionEventDetail(eventId);
        return new SessionsLogEventDescription(eventId, details.Description);
    }

    /// <inheritdoc cref="GetSessionLogEventDetailsAsync(long[], CancellationToken)"/>
    public async Task<SessionsLogEventDescription> GetSessionLogEventDetailsAsync(long eventId, CancellationToken token = default)
    {
        SessionLogEventDetails details = await Connection.Server.GetSessionEventDetailAsync(eventId, token).ConfigureAwait(false);
        return new SessionsLogEventDescription(eventId, details.Description);
    }

    /// <summary>
    /// Получить подробности о событиях журнала <c>SessionsLog.evn</c>. У событий больше нет описаний, но есть дополнительные элементы в описании.
    /// </summary>
    public SessionsLogEventDescription[] GetSessionLogEventDetails(long[] eventIds)
    {
        // A null or empty id list returns an empty array without calling the server.
        if (eventIds.IsNullOrEmpty())
            return [];

        // The result has one element per detail the server returns, so its length and order follow
        // the server and may differ from eventIds.
        SessionLogEventDetails[] eventDetails = Connection.Server.GetSessionEventDetails(eventIds);

        var eventDescriptions = new SessionsLogEventDescription[eventDetails.Length];

        for (int i = 0; i < eventDetails.Length; i++)
            eventDescriptions[i] = new SessionsLogEventDescription(eventDetails[i].EventId, eventDetails[i].Description);

        return eventDescriptions;
    }

    /// <inheritdoc cref="GetSessionLogEventDetails(long[])"/>
    public async Task<SessionsLogEventDescription[]> GetSessionLogEventDetailsAsync(long[] eventIds, CancellationToken token = default)
    {
        // A null or empty id list returns an empty array without calling the server.
        if (eventIds.IsNullOrEmpty())
            return [];

        // The result has one element per detail the server returns, so its length and order follow
        // the server and may differ from eventIds.
        SessionLogEventDetails[] eventDetails = await Connection.Server.GetSessionEventDetailsAsync(eventIds, token).ConfigureAwait(false);

        var eventDescriptions = new SessionsLogEventDescription[eventDetails.Length];

        for (int i = 0; i < eventDetails.Length; i++)
            eventDescriptions[i] = new SessionsLogEventDescription(eventDetails[i].EventId, eventDetails[i].Description);

        return eventDescriptions;
    }

    /// <summary>
    /// Получить подробности о событиях журнала <c>SessionsLog.evn</c>. У событий больше нет описаний, но есть дополнительные элементы в описании, которые автоматически десериализуются.
    /// </summary>
    public Dictionary<long, SessionEventBaseLogDescription?> GetSessionLogEventDetailObjects(long[] eventIds)
    {
        // A null or empty id list returns an empty dictionary without calling the server.
        if (eventIds.IsNullOrEmpty())
            return [];

        // Будем проходить метод десериализации описаний, причём для всех событий указанных в eventIds
        // Важно, чтобы eventId была первая! В этом случае можно будет в методе десериализации передать уже сгруженный объект,
        // чтобы несколько раз не тащить одни и те же записи в методе десериализации.
        using var filter = new Filter();
        // The log entries are loaded in one request first, so the deserializer gets each entry's
        // event type without fetching records one by one.
        filter.Terms.Add(new LogTerm(SessionsLogFields.Id, ComparisonOperator.IsOneOf, eventIds));
        List<SessionsLog> sessionsLogs = Load(filter);

        // This is a second server call. The entries and the details are matched by EventId below,
        // not by position.
        SessionLogEventDetails[] eventDetails = Connection.Server.GetSessionEventDetails(eventIds);

        var eventDescriptions = new Dictionary<long, SessionEventBaseLogDescription?>(eventDetails.Length);

        var deserializer = new SessionLogXmlDescriptionDeserializer();

        for (int i = 0; i < eventDetails.Length; i++)
        {
            long eventId = eventDetails[i].EventId;
            // This is a linear search for each detail, so cost grows with the square of the id
            // count. For example, 1000 ids give up to a million comparisons.
            SessionsLog? logEvent = sessionsLogs.FirstOrDefault(e => e.EventId == eventId);

            // Details with no matching loaded entry are left out, so the dictionary may hold fewer
            // keys than eventIds.
            if (logEvent != null)
            {
                // The cast assumes every non-null description derives from
                // SessionEventBaseLogDescription. A new event type whose description does not
                // would throw here.
                var description = (SessionEventBaseLogDescription?)deserializer.GetDescriptionObject(logEvent, eventDetails[i].Description);
                // Add throws if the server returns the same EventId twice.
                eventDescriptions.Add(eventId, description);
            }
        }

        return eventDescriptions;
    }

    /// <inheritdoc cref="GetSessionLogEventDetailObjects(long[])"/>
    public async Task<Dictionary<long, SessionEventBaseLogDescription?>> GetSessionLogEventDetailObjectsAsync(long[] eventIds, CancellationToken token = default)
    {
        if (eventIds.IsNullOrEmpty())
            return [];

        // Будем проходить метод десериализации описаний, причём для всех событий указанных в eventIds
        // Важно, чтобы eventId была первая! В этом случае можно будет в методе десериализации передать уже сгруженный объект,
        // чтобы несколько раз не тащить одни и те же записи в методе десериализации.
        using var filter = new Filter();

        // The log entries are loaded in one request first, so the deserializer gets each entry's
        // event type without fetching records one by one.
        filter.Terms.Add(new LogTerm(SessionsLogFields.Id, ComparisonOperator.IsOneOf, eventIds));

        List<SessionsLog> sessionsLogs = await LoadAsync(filter, token: token).ConfigureAwait(false);

        // This is a second server call. The entries and the details are matched by EventId below,
        // not by position.
        SessionLogEventDetails[] eventDetails = await Connection.Server.GetSessionEventDetailsAsync(eventIds, token).ConfigureAwait(false);

        var eventDescriptions = new Dictionary<long, SessionEventBaseLogDescription?>(eventDetails.Length);

        var deserializer = new SessionLogXmlDescriptionDeserializer();

        for (int i = 0; i < eventDetails.Length; i++)
        {
            long eventId = eventDetails[i].EventId;
            // This is a linear search for each detail, so cost grows with the square of the id
            // count.
            SessionsLog? logEvent = sessionsLogs.FirstOrDefault(e => e.EventId == eventId);

            // Details with no matching loaded entry are left out, so the dictionary may hold fewer
            // keys than eventIds.
            if (logEvent != null)
            {
                // The cast assumes every non-null description derives from
                // SessionEventBaseLogDescription.
                var description = (SessionEventBaseLogDescription?)deserializer.GetDescriptionObject(logEvent, eventDetails[i].Description);
                // Add throws if the server returns the same EventId twice.
                eventDescriptions.Add(eventId, description);
            }
        }

        return eventDescriptions;
    }

    /// <inheritdoc/>
    internal override DataTableConverter<SessionsLog> CreateConverter(CancellationToken token = default)
    {
        // A new converter is created for each load, and the caller disposes of it.
        return new SessionsLogConverter(Connection, token);
    }
}
