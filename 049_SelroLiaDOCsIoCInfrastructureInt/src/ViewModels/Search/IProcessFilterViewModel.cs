/*
 * Extends the filter view model with adding a variable term, plus its matching Can check.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IProcessFilterViewModel : IFilterViewModel
	{
		void AddVariableTerm();
		bool CanAddVariableTerm();
	}
}
