/*
 * WPF-side counterpart, initialized with the base classes tree and told when view selections have
 * loaded.
 */
using System.Threading;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceClassesTreeViewModelWpf
  {
    void Initialize(IReferenceClassesTreeViewModel baseReferenceClassesTreeVm);
    void OnViewSelectionsLoaded(CancellationToken cancellationToken);
  }
}
