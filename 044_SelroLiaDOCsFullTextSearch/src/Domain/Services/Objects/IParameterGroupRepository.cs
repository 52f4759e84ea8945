using SelroLia.DOCs.Data;
using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    /// <summary>
    /// Определяет интерфейс репозитория для групп параметров.
    /// </summary>
    public interface IParameterGroupRepository
    {
        /// <summary>
        /// Получает группу параметров по идентификатору.
        /// </summary>
        /// <param name="groupId">Идентификатор группы параметров.</param>
        /// <returns>Группа параметров.</returns>
        ParameterGroup GetById(int groupId);

        /// <summary>
        /// Получает группы параметров по идентификатору класса объектов.
        /// </summary>
        /// <param name="classId">Идентификатор класса объектов.</param>
        /// <returns>Список групп параметров.</returns>
        ICollection<ParameterGroup> GetByClassId(int classId);
    }
}
