/*
 * WPF column contract that takes a base column view model, supplies tool tips and handles closing.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IDesignContextChangesColumnViewModelWpf
    {
        void Initialize(IBaseDesignContextChangesColumnViewModel baseVm);
        void OnClosing();
        object GetToolTip();
    }
}
