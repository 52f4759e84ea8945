/*
 * WPF-side counterpart of the link context menu, initialized with its owner, adding assignment
 * actions and progress-with-dialogs support.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceObjectLinkContextMenuViewModelWpf : ISupportAssignmentActions, ISupportProgressIndicatorWithDialogs
  {
    void Initialize(IReferenceObjectLinkContextMenuViewModel owner);
  }
}
