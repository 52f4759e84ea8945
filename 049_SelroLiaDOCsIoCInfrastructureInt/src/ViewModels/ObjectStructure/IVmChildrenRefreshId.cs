using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectStructure
{
    /// <summary>
    /// Интерфейс, описывающий модель представления, которая хочет сохранять "id" обновления дочерних элементов у себя.
    /// </summary>
    public interface IVmChildrenRefreshId
    {
        /// <summary>
        /// Id последнего обновления дочерних элементов.
        /// </summary>
        Guid LastChildrenRefreshId { get; set; }
    }
}
