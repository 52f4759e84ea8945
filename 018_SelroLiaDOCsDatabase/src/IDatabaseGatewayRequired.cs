using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Интерфейс помечает объекты, для работы которых необходимо обращение к БД
    /// </summary>
    public interface IDatabaseGatewayRequired
    {
        /// <summary>
        /// Объект правителя БД
        /// </summary>
        DatabaseGateway Database { get; }
        /// <summary>
        /// Тип сервера БД.
        /// </summary>
        DatabaseServerType DatabaseServer { get; }
    }
}
