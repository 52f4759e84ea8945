using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    /// <summary>
    /// Определяет интерфейс сервиса для массового индексирования и обновления документов объектов.
    /// </summary>
    public interface IObjectDocumentBulkService
    {
        /// <summary>
        /// Индексирует документы объектов для указанной группы параметров.
        /// </summary>
        /// <param name="objects">Коллекция объектов для индексации.</param>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        void Index(IEnumerable<ObjectData> objects, ParameterGroupId parameterGroupId);
        /// <summary>
        /// Обновляет документы объектов для указанной группы параметров.
        /// </summary>
        /// <param name="objects">Коллекция объектов для обновления.</param>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        void Update(IEnumerable<ObjectData> objects, ParameterGroupId parameterGroupId);
    }
}
