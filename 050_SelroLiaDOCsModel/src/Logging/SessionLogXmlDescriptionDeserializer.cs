using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Автоматический дессерилизатор описаний записей журнала событий <c>SessionsLog.evn</c>.
/// </summary>
/// <remarks>В описаниях записей журнала событий <c>SessionsLog.evn</c> могут содержаться дополнительные элементы, которые подлежат автоматической дессерилизации.
/// Каждый тип события имеет свой набор дополнительных элементов и если известен тип события, то можно получить его описание используя данные дополнительные элементы.</remarks>
internal class SessionLogXmlDescriptionDeserializer
{
    /// <summary>
    /// Возвращает разобранное описание записи журнала <c>SessionsLog.evn</c> в зависимости от её типа.
    /// </summary>
    public object? GetDescriptionObject(SessionsLog sessionsLog, string? xmlDescription)
    {
        // Only the log entry's event type is used; the record itself is not read further, so
        // callers that already hold a loaded entry avoid a second server round trip.
        return GetDescriptionObject(sessionsLog.EventType, xmlDescription);
    }

    /// <summary>
    /// Возвращает разобранное описание записи журнала <c>SessionsLog.evn</c> в зависимости от её типа.
    /// </summary>
    public object? GetDescriptionObject(long eventId, string? xmlDescription, SessionsLogManager manager)
    {
        // Loads the entry from the server just to learn its event type. If no entry with this id
        // comes back, the result is null and the next line throws.
        SessionsLog sessionLogEvent = GetSessionLogEvent(eventId, manager);
        return GetDescriptionObject(sessionLogEvent.EventType, xmlDescription);
    }

    /// <summary>
    /// Возвращает разобранное описание записи журнала <c>SessionsLog.evn</c> в зависимости от её типа.
    /// </summary>
    public object? GetDescriptionObject(SessionLogEventType eventType, string? xmlDescription)
    {
        // The event type alone decides which XML schema the description is read with. Login,
        // logout and timeout share the base schema, and LoginFailed has its own.
        switch (eventType)
        {
            case SessionLogEventType.LoginSuccessful:
            case SessionLogEventType.Logout:
            case SessionLogEventType.TimeoutExpired:
                // Each parsed XML object is wrapped in a display description. A new event type
                // needs its own case here, or it falls through to null.
                return new SessionEventBaseLogDescription(XmlHelper.Deserialize<SessionEventBaseXmlDescription>(xmlDescription));

            case SessionLogEventType.LoginFailed:
                return new SessionEventLoginFailedLogDescription(XmlHelper.Deserialize<SessionEventLoginFailedXmlDescription>(xmlDescription));

            case SessionLogEventType.Undefined:
            default:
                // Undefined and any unknown event type give null rather than an error, so callers must
                // accept a null description.
                return null;
        }
    }

    /// <summary>
    /// Asks for at most one record filtered by id.
    /// </summary>
    private static SessionsLog? GetSessionLogEvent(long eventId, SessionsLogManager manager)
    {
        using var filter = new Filter();
        filter.Terms.Add(new LogTerm(SessionsLogFields.Id, ComparisonOperator.Equal, eventId));

        List<SessionsLog> sessionsLogs = manager.Load(filter, 1);
        // The result is searched again by EventId and not simply indexed, so an empty list gives
        // null instead of an out-of-range exception.
        return sessionsLogs.FindLast(e => e.EventId == eventId);
    }
}
