using System;

using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.StagesLog;
using SelroLia.DOCs.Model.Internal.Loaders;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Запись журнала событий переключения стадий.
/// </summary>
public sealed class StagesLog
{
    internal StagesLog(ServerConnection connection, StagesLogMapping table, int row)
    {
        // A null connection or table throws before any row is read.
        Connection = connection ?? throw new ArgumentNullException(nameof(connection));

        if (table == null)
            throw new ArgumentNullException(nameof(table));

        // The row index is not checked here, so the table accessors decide what happens with a bad
        // index.
        EventId = table.GetEventId(row);
        // The server's raw value is cast to the enum without checking, so unknown values pass
        // through.
        EventType = (StagesLogEventType)table.GetEventType(row);

        // Время с сервера возвращается в UTC.
        EventTime = table.GetEventTime(row).ToLocalTime();

        // The remaining fields are copied as they are, so they may be null.
        UserId = table.GetUserId(row);
        User = table.GetUser(row);
        Host = table.GetHost(row);
        Stage = table.GetStage(row);
        Scheme = table.GetScheme(row);
    }

    /// <summary>
    /// Подключение к серверу.
    /// </summary>
    public ServerConnection Connection { get; }

    /// <summary>
    /// Уникальный идентификатор события.
    /// </summary>
    public long EventId { get; }

    /// <summary>
    /// Тип события.
    /// </summary>
    public StagesLogEventType EventType { get; }

    /// <summary>
    /// Время записи.
    /// </summary>
    public DateTime EventTime { get; }

    /// <summary>
    /// Идентификатор пользователя.
    /// </summary>
    public int UserId { get; }

    /// <summary>
    /// Пользователь.
    /// </summary>
    public string? User { get; }

    /// <summary>
    /// Хост.
    /// </summary>
    public string? Host { get; }

    /// <summary>
    /// Стадия.
    /// </summary>
    public string? Stage { get; }

    /// <summary>
    /// Схема.
    /// </summary>
    public string? Scheme { get; }
}
