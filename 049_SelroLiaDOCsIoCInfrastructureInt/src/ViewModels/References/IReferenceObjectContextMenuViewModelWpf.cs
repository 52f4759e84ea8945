/*
 * WPF-side context menu helper, initialized with a menu, that creates a reference view provider
 * for a hyperlink owner.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceObjectContextMenuViewModelWpf
  {
    void Initialize(IContextMenu menu);

    IReferenceViewProvider CreateViewProvider(ISupportReferenceObjectHyperlink owner);
  }
}
