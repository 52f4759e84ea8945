using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectStructure
{
    /// <summary>
    /// Интерфейс, описывающий модель представления объекта различных представлений структуры объектов.
    /// </summary>
    public interface IStructureObjectViewModel :
        IHierarchicalDataObjectViewModel,
        IDialogOwnerWindowSource
    {
        /// <summary>
        /// Получает Guid объекта, с которым связана текущая модель представления.
        /// </summary>
        Guid Guid { get; }
    }
}
