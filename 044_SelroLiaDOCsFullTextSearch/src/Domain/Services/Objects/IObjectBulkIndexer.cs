using SelroLia.DOCs.Data;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    /// <summary>
    /// Определяет интерфейс для массового индексирования объектов.
    /// </summary>
    public interface IObjectBulkIndexer
    {
        /// <summary>
        /// Индексирует объекты для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroup">Группа параметров для массового индексирования.</param>
        void IndexObjects(ParameterGroup parameterGroup);

        /// <summary>
        /// Обновляет объекты для указанной группы параметров с указанными параметрами.
        /// </summary>
        /// <param name="parameterGroup">Группа параметров для массового обновления.</param>
        /// <param name="updatingParameters">Параметры, которые необходимо обновить.</param>
        void UpdateObjects(ParameterGroup parameterGroup, ICollection<ParameterId> updatingParameters);
    }
}
