/*
 * Avalonia-side counterpart, initialized with the base reference explorer view model.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceExplorerViewModelAvalonia
  {
    void Initialize(IReferenceExplorerViewModel baseReferenceExplorerVm);
  }
}
