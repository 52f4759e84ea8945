using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries;
using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Searching
{
    /// <summary>
    /// Определяет интерфейс сервиса полнотекстового поиска.
    /// </summary>
    public interface IFullTextSearchService
    {
        /// <summary>
        /// Выполняет поиск объектов по указанному запросу и идентификатору группы параметров.
        /// </summary>
        /// <param name="query">Запрос поиска.</param>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        /// <returns>Коллекция найденных объектов.</returns>
        IReadOnlyCollection<ObjectVersion> SearchObjects(SearchQuery query, ParameterGroupId parameterGroupId);
        /// <summary>
        /// Выполняет поиск файлов по указанному запросу.
        /// </summary>
        /// <param name="query">Запрос поиска.</param>
        /// <returns>Коллекция найденных версий файлов.</returns>
        IReadOnlyCollection<ObjectVersion> SearchFiles(SearchQuery query);
    }
}
