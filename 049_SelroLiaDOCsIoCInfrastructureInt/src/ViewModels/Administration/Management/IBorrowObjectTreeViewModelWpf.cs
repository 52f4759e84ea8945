/*
 * Tree view model told when view selections have loaded. It receives the collection and a
 * cancellation token.
 */
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ViewSelections;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Administration.Management
{
	public interface IBorrowObjectTreeViewModelWpf
	{
		void ViewSelectionsLoaded(IViewSelectionCollection viewSelectionCollection, CancellationToken cancellationToken);
	}
}
