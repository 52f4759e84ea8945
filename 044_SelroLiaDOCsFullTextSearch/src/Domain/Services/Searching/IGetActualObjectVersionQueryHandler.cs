using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Searching
{
    /// <summary>
    /// Определяет интерфейс обработчика запросов для получения актуальной версии объекта.
    /// </summary>
    internal interface IGetActualObjectVersionQueryHandler
    {
        /// <summary>
        /// Обрабатывает запрос на получение актуальной версии объекта.
        /// </summary>
        /// <param name="query">Запрос на получение актуальной версии объекта.</param>
        /// <returns>Коллекция актуальных версий объектов.</returns>
        ICollection<ObjectVersion> Handle(GetActualObjectVersionQuery query);
    }
}
