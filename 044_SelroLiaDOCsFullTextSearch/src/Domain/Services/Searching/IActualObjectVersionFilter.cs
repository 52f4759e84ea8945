using SelroLia.DOCs.Common;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Indices;
using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Searching
{
    /// <summary>
    /// Определяет интерфейс фильтра актуальных версий объектов.
    /// </summary>
    internal interface IActualObjectVersionFilter
    {
        /// <summary>
        /// Применяет фильтр к списку объектов.
        /// </summary>
        /// <param name="objects">Список объектов для фильтрации.</param>
        /// <param name="context">Контекст применения фильтра.</param>
        /// <returns>Отфильтрованный список объектов.</returns>
        ICollection<ObjectVersion> Apply(IEnumerable<ObjectVersion> objects, ActualObjectVersionFilterContext context);
    }
}
