namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Arguments of the ViewChanged event with the current and the previous view.
    /// </summary>
    public interface IViewChangedArgs
    {
        /// <summary>
        /// Текущая форма представления
        /// </summary>
        IView Current { get; }
        /// <summary>
        /// Предыдущая форма представления
        /// </summary>
        IView Previous { get; } 
    }
}
