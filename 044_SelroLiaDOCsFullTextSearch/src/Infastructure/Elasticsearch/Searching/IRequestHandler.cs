using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries;
using Nest;
using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Searching
{
    /// <summary>
    /// Определяет интерфейс обработчика запросов.
    /// </summary>
    internal interface IRequestHandler
    {
        /// <summary>
        /// Обрабатывает запрос поиска.
        /// </summary>
        /// <param name="indexName">Имя индекса.</param>
        /// <param name="searchQuery">Запрос поиска.</param>
        /// <param name="client">Клиент Elasticsearch.</param>
        /// <returns>Коллекция результатов поиска.</returns>
        IReadOnlyCollection<ObjectVersion> Handle(string indexName, SearchQuery searchQuery, ElasticClient client);
    }
}
