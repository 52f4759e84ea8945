using SelroLia.DOCs.IoC.Infrastructure.Interfaces.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    /// <summary>
    /// Класс перетаскивания для таблицы маршрутов переходов и состояний.
    /// </summary>
    public interface ITransitionStateRouteTableDragDropHelper : IDragDropHelper
    {
        /// <summary>
        /// Binds the helper to the table view model before any drag starts.
        /// </summary>
        void Initialize(IViewModel owner);
    }
}
