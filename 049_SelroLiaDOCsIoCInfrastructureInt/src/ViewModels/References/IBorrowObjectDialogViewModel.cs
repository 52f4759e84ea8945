using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References.Borrowing;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель представления диалога заимствования объекта из другого справочника.
    /// </summary>
    public interface IBorrowObjectDialogViewModel :
        ILayoutViewModel,
        IViewModelWithInitialization,
        IViewModel,
        IDialogOwnerWindowSource,
        ISupportDefaultCommand,
        ISupportReadOnly
    {
        /// <summary>
        /// Returns what was chosen in the tree: the source object and the borrowing options applied
        /// to it.
        /// </summary>
        BorrowObjectStruct GetTreeViewModelBorrowObjectStruct();
    }
}
