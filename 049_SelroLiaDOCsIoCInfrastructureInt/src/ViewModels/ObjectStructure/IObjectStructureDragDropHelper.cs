using SelroLia.DOCs.IoC.Infrastructure.Interfaces.DragDrop;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectStructure
{
    /// <summary>
    /// Интерфейс, описывающий класс, осуществляющий 
    /// необходимые операции при перетаскивании объектов.
    /// </summary>
    public interface IObjectStructureDragDropHelper : IDragDropHelper
    {
        /// <summary>
        /// Очищает кэш контроллера.
        /// </summary>
        void Clear();
    }
}
