/*
 * Gives a filter editor its Filter, variables, owner and display flags, and creates term view
 * models, group view models and new terms for a group.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Search;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IFilterDataProvider
	{
		bool ShowFormula { get; }
		bool ShowVariable { get; }
		bool ShowParameterAsValue { get; }
		bool ShowValueType { get; }
		bool CanEditVariable { get; }
		bool ExcludeLogicalOperatorElse { get; }
		Filter Filter { get; }
		IVariableCollectionSource Variables { get; }
		ILayoutViewModel Owner { get; }

		IFilterTermViewModel CreateTermViewModel(Term term);
		IFilterGroupViewModel CreateTermGroupViewModel(TermGroup termGroup);
		Term CreateTerm(TermGroup group);

		/// <summary>
		/// Returns the data template for a filter item and column, and hands back the matching
		/// repository item through the out parameter.
		/// </summary>
		IDataTemplate GetTemplate(IFilterItemViewModel termViewModel, FilterItemParameter column, out IRepositoryItem repositoryItem);
	}
}
