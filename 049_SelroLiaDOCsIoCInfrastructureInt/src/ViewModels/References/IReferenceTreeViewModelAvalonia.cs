using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceTreeViewModelAvalonia
  {
    /// <summary>
    /// Binds the Avalonia layer to the base tree view model. Call this before creating any
    /// providers.
    /// </summary>
    void Initialize(IReferenceTreeViewModel baseReferenceTreeViewModel);

    IReferenceViewProvider CreateReferenceViewProvider();
    IViewSelectionProvider CreateViewSelectionProvider();
  }
}
