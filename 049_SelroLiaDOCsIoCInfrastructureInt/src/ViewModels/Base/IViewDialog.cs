namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Представления которые могут закрываться, должны иметь такой интерфейс для поддержки подтвердения изменений (например, фильтра).
    /// </summary>
    public interface IViewDialog
    {
        /// <summary>
        /// Commits pending changes, such as a filter, before the view closes.
        /// </summary>
        void Commit();
    }
}
