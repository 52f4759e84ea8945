using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
    /// <summary>
    /// Контекст события шлюза.
    /// </summary>
    public interface IGatewayEventContext
    {
        /// <summary>
        /// Шлюз базы данных.
        /// </summary>
        DatabaseGateway Database { get; }

        /// <summary>
        /// Сессия клиентского приложения.
        /// </summary>
        ClientSessionData Session { get; }
    }
}
