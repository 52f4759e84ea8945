namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Closes any open inline text editors, for example before saving or a command.
    /// </summary>
    public interface ISupportEditors
    {
        /// <summary>
        /// Закрывает все контролы с текстовыми полями
        /// </summary>
        void CloseEditor();
    }
}
