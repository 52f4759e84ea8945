namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Lock that stops the selection from being changed.
    /// </summary>
    public interface ISupportSelectionLock
    {
        /// <summary>
        /// Заблокировано ли выделение объектов
        /// </summary>
        bool SelectionLocked { get; set; }
    }
}
