using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.StagesLog;
using SelroLia.DOCs.Model.Internal.Loaders;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Специализированный менеджер журнала событий переключения стадий.
/// </summary>
public sealed class StagesLogManager : SpecialLogManager<StagesLog>
{
    /// <summary>
    /// Конструктор объекта специализированного менеджера журнала событий.
    /// </summary>
    /// <param name="connection">Подключение к серверу.</param>
    public StagesLogManager(ServerConnection connection)
        : base(connection)
    {
    }

    /// <inheritdoc cref="SpecialLogManager.Type"/>
    protected override LogManagerType Type => LogManagerType.Stage;

    /// <summary>
    /// Получить параметры фильтра для журнала событий.
    /// </summary>
    /// <returns></returns>
    public StagesLogFilterParameters GetStagesEventFilterParameters()
    {
        // The filter parameters come straight from the server; nothing is cached here.
        return Connection.Server.GetStagesEventFilterParameters();
    }

    /// <summary>
    /// Получить параметры фильтра для журнала событий.
    /// </summary>
    public ValueTask<StagesLogFilterParameters> GetStagesEventFilterParametersAsync(CancellationToken token = default)
    {
        // The server call's ValueTask is returned directly, without awaiting it here.
        return Connection.Server.GetStagesEventFilterParametersAsync(token);
    }

    /// <inheritdoc/>
    internal override DataTableConverter<StagesLog> CreateConverter(CancellationToken token = default)
    {
        // A new converter is created for each load, and the base manager disposes of it.
        return new StagesLogConverter(Connection, token);
    }
}
