/*
 * Adds view selections to a collection, using a caller-supplied predicate that tests each view
 * model against the current object.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ViewSelections;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
	public interface IVersionsTreeViewModelWpf
	{
		void AddViewSelections(IViewSelectionCollection viewSelections, System.Func<IReferenceObjectViewModel, bool> isCurrentObjectMatch);
	}
}
