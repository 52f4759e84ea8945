/*
 * Explorer view model that pairs a tree view model with a grid view model. It adds selection
 * support and a window source for dialogs.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.TreeViewModel;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
	public interface IExplorerViewModel : ISupportSelection, IDialogOwnerWindowSource
	{
		ITreeViewModel TreeViewModel { get; }
		IGridViewModel GridViewModel { get; }
	}
}
