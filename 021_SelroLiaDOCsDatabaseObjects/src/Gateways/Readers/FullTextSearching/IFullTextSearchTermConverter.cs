using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching
{
    /// <summary>
    /// Конвертер поисковых условий полнотекстового поиска.
    /// </summary>
    public interface IFullTextSearchTermConverter
    {
        /// <summary>
        /// Конвертирует поисковые условия полнотекстового поиска.
        /// Цель конвертации - использовании в полнотекстовом поиске делегированных объектов.
        /// </summary>
        /// <param name="searchTerm">Исходные поисковые условия</param>
        /// <returns>Конвертированные поисковые условия по данным делегирования</returns>
        SearchTerm Convert(SearchTerm searchTerm);
    }
}
