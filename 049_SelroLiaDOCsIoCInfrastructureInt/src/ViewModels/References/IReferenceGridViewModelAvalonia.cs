/*
 * Avalonia-side counterpart of the reference grid. It is initialized with the base grid and
 * creates the view selection and reference view providers.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceGridViewModelAvalonia
  {
    void Initialize(IReferenceGridViewModel baseReferenceGridViewModel);

    IViewSelectionProvider CreateViewSelectionProvider();
    IReferenceViewProvider CreateReferenceViewProvider();
  }
}
