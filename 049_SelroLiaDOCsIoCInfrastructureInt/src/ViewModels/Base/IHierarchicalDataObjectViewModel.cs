namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Tree node contract: a node also serves as a dialog owner source, so dialogs opened for it
    /// can be parented to the window that shows it.
    /// </summary>
    public interface IHierarchicalDataObjectViewModel : IDataObjectViewModel, IDialogOwnerWindowSource
    {
        #region Properties

        /// <summary>
        /// Определяет наличие/отсутствие дочерних элементов.<para/>
        /// <c>true</c> - дочерние элементы есть,
        /// <c>false</c> - дочерних элементов нет.
        /// </summary>
        bool HasChildren { get; set; }

        /// <summary>
        /// Child collection shown under this node; HasChildren is a separate flag, so it can report
        /// children before this collection is filled.
        /// </summary>
        IBaseUICollection Children { get; set; }

        /// <summary>
        /// Определяет раскрыт/свернут объект в дереве. <br/>
        /// <c>true</c> - элемент раскрыт,
        /// <c>false</c> - элемент свернут.
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Узел, которому принадлежит данный объект в дереве.
        /// </summary>
        /// <remarks>Возвращает коллекцию, родительскую по отношению к коллекции, содержащей данный объект.</remarks>
        IDataObjectViewModel Parent { get; }

        #endregion Properties
    }
}
