/*
 * WPF-side counterpart of the reference explorer. After it is initialized with the base view
 * model, it supplies a file preview panel, a configuration info tooltip and a lookup of preview
 * panel commands.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceExplorerViewModelWpf
  {
    void Initialize(IReferenceExplorerViewModel baseReferenceExplorerVm);
    IPanel GetFilePreviewPanelViewModel(IViewModel owner);

    /// <summary>
    /// Try pattern: the return value says whether the command matched, and the integer comes back
    /// through result.
    /// </summary>
    bool TryGetPreviewPanelCommand(IBaseCommand command, out int result);

    IConfigurationInfoToolTip CreateConfigurationInfoToolTip();
  }
}
