using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Базовый класс специализированного менеджера журнала.
/// </summary>
public abstract class SpecialLogManager
{
    /// <inheritdoc cref="LogManagerType"/>
    protected abstract LogManagerType Type { get; }

    /// <summary>
    /// Конструктор объекта специализированного менеджера журнала.
    /// </summary>
    /// <param name="connection">Подключение к серверу.</param>
    protected SpecialLogManager(ServerConnection connection)
    {
        // A null connection is rejected here, so Connection is never null in derived managers.
        Connection = connection ?? throw new ArgumentNullException(nameof(connection));
    }

    /// <summary>
    /// Подключение к серверу.
    /// </summary>
    public ServerConnection Connection { get; }

    /// <summary>
    /// Очищает журнал событий.
    /// </summary>
    /// <param name="fromDate">Очищать события записанные ранее этой даты.</param>
    /// <param name="toDate">Очищать события записанные не позже этой даты.</param>
    public virtual void CleanLog(DateTime fromDate, DateTime toDate)
    {
        // Type chooses which server log is cleared, so each manager clears only its own log.
        Connection.Server.CleanLogs(Type, new LogCleanSettings(fromDate, toDate));
    }

    /// <summary>
    /// Очищает журнал событий асинхронно.
    /// </summary>
    /// <param name="fromDate">Очищать события записанные ранее этой даты.</param>
    /// <param name="toDate">Очищать события записанные не позже этой даты.</param>
    public virtual ValueTask CleanLogAsync(DateTime fromDate, DateTime toDate, CancellationToken token = default)
    {
        // The server call's ValueTask is returned directly, without awaiting it here.
        return Connection.Server.CleanLogsAsync(Type, new LogCleanSettings(fromDate, toDate), token);
    }
}

/// <summary>
/// Базовый класс специализированного менеджера журнала.
/// </summary>
/// <typeparam name="TLog">Тип записи в журнале.</typeparam>
public abstract class SpecialLogManager<TLog> : SpecialLogManager
    where TLog : class
{
    /// <summary>
    /// Создаёт конвертер записей журнала.
    /// </summary>
    internal abstract DataTableConverter<TLog> CreateConverter(CancellationToken token = default);

    /// <summary>
    /// Конструктор объекта специализированного менеджера журнала.
    /// </summary>
    /// <param name="connection">Подключение к серверу.</param>
    protected SpecialLogManager(ServerConnection connection)
        : base(connection)
    {
    }

    /// <summary>
    /// Загружает записи журнала.
    /// </summary>
    /// <param name="count">Максимальное количество записей.</param>
    /// <param name="loadSettings">Настройки загружаемых данных.</param>
    /// <returns>Записи журнала.</returns>
    public List<TLog> Load(int count = -1, LogLoadSettings? loadSettings = null)
    {
        // A null filter loads entries without any filter. A count of -1 is the default passed when
        // no limit is given.
        return Load(null, count, loadSettings);
    }

    /// <summary>
    /// Загружает записи журнала асинхронно.
    /// </summary>
    /// <param name="count">Максимальное количество записей.</param>
    /// <param name="loadSettings">Настройки загружаемых данных.</param>
    /// <returns>Записи журнала.</returns>
    public Task<List<TLog>> LoadAsync(int count = -1, LogLoadSettings? loadSettings = null, CancellationToken token = default)
    {
        // A null filter loads entries without any filter. A count of -1 is the default passed when
        // no limit is given.
        return LoadAsync(null, count, loadSettings, token);
    }

    /// <summary>
    /// Загружает записи журнала.
    /// </summary>
    /// <param name="filter">Фильтр записей журнала.</param>
    /// <param name="count">Максимальное количество записей.</param>
    /// <param name="loadSettings">Настройки загружаемых данных.</param>
    /// <returns>Записи журнала.</returns>
    public virtual List<TLog> Load(Filter? filter, int count = -1, LogLoadSettings? loadSettings = null)
    {
        // The settings are built before the converter is created, and the lambda captures them for
        // the server call.
        SelroLia.DOCs.Data.Logging.LogLoadSettings settings = CreateSettings(filter, count, loadSettings);

        using DataTableConverter<TLog> converter = CreateConverter();

        // The converter is disposed of when the method returns, after DataTableLoader has finished
        // reading.
        return DataTableLoader.Load(converter, (s, c) => s.GetLogs(Type, settings, c));
    }

    /// <summary>
    /// Загружает записи журнала асинхронно.
    /// </summary>
    /// <param name="filter">Фильтр записей журнала.</param>
    /// <param name="count">Максимальное количество записей.</param>
    /// <param name="loadSettings">Настройки загружаемых данных.</param>
    /// <returns>Записи журнала.</returns>
    public virtual async Task<List<TLog>> LoadAsync(Filter? filter, int count = -1, LogLoadSettings? loadSettings = null, CancellationToken token = default)
    {
        SelroLia.DOCs.Data.Logging.LogLoadSettings settings = CreateSettings(filter, count, loadSettings);

        using DataTableConverter<TLog> converter = CreateConverter(token);

        // The await keeps the converter alive until loading completes. Returning the task without
        // awaiting would dispose of it too early.
        return await DataTableLoader.LoadAsync(converter, (s, c) => s.GetLogsAsync(Type, settings, c), token: token).ConfigureAwait(false);
    }

    /// <summary>
    /// This maps the public load settings to the server-side type of the same name, which is why
    /// the name is fully qualified.
    /// </summary>
    private static SelroLia.DOCs.Data.Logging.LogLoadSettings CreateSettings(Filter? filter, int count, LogLoadSettings? loadSettings)
    {
        // A null filter or null loadSettings gives null server filter and field values.
        return new SelroLia.DOCs.Data.Logging.LogLoadSettings(count, filter?.ToLoadSettingsFilter()) { Fields = loadSettings?.GetFields() };
    }
}
