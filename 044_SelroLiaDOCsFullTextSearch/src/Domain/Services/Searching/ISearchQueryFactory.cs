using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Searching
{
    /// <summary>
    /// Определяет интерфейс фабрики запросов поиска.
    /// </summary>
    public interface ISearchQueryFactory
    {
        /// <summary>
        /// Создает запрос поиска по параметру.
        /// </summary>
        /// <param name="parameter">Информация о параметре.</param>
        /// <param name="searchTerm">Условие поиска.</param>
        /// <returns>Запрос поиска.</returns>
        SearchQuery CreateSearchQueryByParameter(ParameterInfo parameter, SearchTerm searchTerm);

        /// <summary>
        /// Создает запрос поиска по содержимому файла.
        /// </summary>
        /// <param name="searchTerm">Условие поиска.</param>
        /// <returns>Запрос поиска.</returns>
        SearchQuery CreateFileContentSearchQuery(SearchTerm searchTerm);
    }
}
