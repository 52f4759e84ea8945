using SelroLia.DOCs.Data;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    /// <summary>
    /// Определяет интерфейс фабрики для создания читателей страниц объектов.
    /// </summary>
    public interface IObjectDataPageReaderFactory
    {
        /// <summary>
        /// Создает читателя страниц данных объектов для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroup">Группа параметров для чтения объектов.</param>
        /// <param name="pageSize">Размер страницы.</param>
        /// <returns>Перечислитель страниц данных объектов.</returns>
        IEnumerator<ICollection<ObjectData>> CreatePageReader(ParameterGroup parameterGroup, int pageSize);
        /// <summary>
        /// Создает читателя страниц данных объектов для указанной группы параметров и параметров.
        /// </summary>
        /// <param name="parameterGroup">Группа параметров для чтения объектов.</param>
        /// <param name="parameters">Параметры для чтения объектов.</param>
        /// <param name="pageSize">Размер страницы.</param>
        /// <returns>Перечислитель страниц данных объектов.</returns>
        IEnumerator<ICollection<ObjectData>> CreatePageReader(ParameterGroup parameterGroup, ICollection<ParameterId> parameters, int pageSize);
    }
}
