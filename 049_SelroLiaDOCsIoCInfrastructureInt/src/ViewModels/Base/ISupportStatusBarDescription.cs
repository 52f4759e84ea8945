namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Hint text shown in the status bar.
    /// </summary>
    public interface ISupportStatusBarDescription
    {
        /// <summary>
        /// Подсказка отображаемая в статусной строке
        /// </summary>
        string StatusBarDescription { get; set; }        
    }
}
