using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching
{
    /// <summary>
    /// Фабрика для создания конвертера поисковых условий, используемых для полнотекстового поиска.
    /// </summary>
    public interface IFullTextSearchTermConverterFactory
    {
        /// <summary>
        /// Создает конвертер поисковых условий полнотекстового поиска для использования в полнотекстовом поиске делегированных объектов.
        /// </summary>
        /// <param name="database">Подключения к делегированной базе данных </param>
        /// <param name="clientSessionData">Сессия делегированной антенны</param>
        /// <returns>Конвертер поисковых условий полнотекстового поиска</returns>
        IFullTextSearchTermConverter Create(DatabaseGateway database, ClientSessionData clientSessionData);
    }
}
