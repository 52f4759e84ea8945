/*
 * Context menu view model for reference object links, exposing the focused object and a call that
 * refreshes its commands.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceObjectLinkContextMenuViewModel : ISupportProgressIndicatorWithDialogs
  {
    IDataObjectViewModel FocusedObject { get; }

    void UpdateCommands();
  }
}
