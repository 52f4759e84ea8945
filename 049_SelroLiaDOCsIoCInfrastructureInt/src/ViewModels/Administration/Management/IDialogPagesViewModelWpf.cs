/*
 * Dialog pages view model that takes in a view selection collection to add.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ViewSelections;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Administration.Management
{
	public interface IDialogPagesViewModelWpf
	{
		void AddViewSelection(IViewSelectionCollection viewSelectionCollection);
	}
}
