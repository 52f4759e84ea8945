/*
 * Extends the filter view model with adding a column term, plus its matching Can check.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IViewSelectionFilterViewModel : IFilterViewModel
	{
		void AddColumnTerm();
		bool CanAddColumnTerm();
	}
}
