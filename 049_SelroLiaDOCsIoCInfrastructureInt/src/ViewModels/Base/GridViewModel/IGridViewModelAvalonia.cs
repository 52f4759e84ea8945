/*
 * Grid contract that adds to IInitializableGridViewModel a view selection provider, a command for
 * showing editors, and an awaitable step that builds customization.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;

public interface IGridViewModelAvalonia : IInitializableGridViewModel
{
    IViewSelectionProvider ViewSelectionProvider { get; }

    Task CreateCustomizationAsync(CancellationToken token);


    System.Windows.Input.ICommand ShowingEditorCommand { get; }

    IViewSelectionProvider CreateViewSelectionProvider();
}
