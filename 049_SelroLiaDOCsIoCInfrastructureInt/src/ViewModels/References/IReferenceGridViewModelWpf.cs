/*
 * WPF-side counterpart of the reference grid. After Initialize receives the base grid view model,
 * it creates view selection and reference view providers, inserts data according to an insert
 * action, and supplies file preview panels and their customization descriptions.
 */
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.IoC.Infrastructure.Enums.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceGridViewModelWpf
  {
    void Initialize(IReferenceGridViewModel baseReferenceGridViewModel);

    IViewSelectionProvider CreateViewSelectionProvider();
    /// <summary>
    /// Asynchronously returns an IInsertData built from the one passed in.
    /// </summary>
    Task<IInsertData> CreateInsertDataProxy(IInsertData insertData, CancellationToken cancellationToken);
    Task<bool> InsertDataObjects(IInsertData insertData, InsertAction insertAction, CancellationToken cancellationToken);

    IPanel GetFilePreviewPanelViewModel(string key, IViewModel owner);

    /// <summary>
    /// Adds descriptions to the collection the caller passes in rather than returning a new one.
    /// </summary>
    Task AddFilePreviewPanelCustomizationDescriptionAsync(System.Collections.Generic.ICollection<IPanelCustomizationDescription> result);

    IReferenceViewProvider CreateReferenceViewProvider();

    /// <summary>
    /// Try pattern: returns false when the command does not match, and the integer comes back
    /// through result.
    /// </summary>
    bool TryGetPreviewPanelCommand(Commands.IBaseCommand command, out int result);
  }
}
