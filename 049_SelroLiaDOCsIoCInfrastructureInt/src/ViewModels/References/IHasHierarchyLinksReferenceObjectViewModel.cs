using System.Collections.Generic;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель представления объекта справочника, с поддержкой иерархических связей.
    /// </summary>
    public interface IHasHierarchyLinksReferenceObjectViewModel :
        IReferenceObjectViewModel,
        IReferenceEntryViewModel,
        IReferenceObjectSource
    {
        /// <summary>
        /// Изменяет иерархические связи.
        /// </summary>
        void ChangeHierarchyLinks(IEnumerable<ComplexHierarchyLink> links);
    }
}
