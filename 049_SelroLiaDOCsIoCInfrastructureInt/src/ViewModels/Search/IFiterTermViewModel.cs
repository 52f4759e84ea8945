/*
 * Declares a hierarchical filter term view model with an untyped variable collection. Its UI-side
 * companion is initialized from that view model, fills variables from a filter data provider and
 * sets a predicate filter on them.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IFilterTermViewModel : IHierarchicalDataObjectViewModel
	{
		object VariableCollection { get; set; }

		void Initialize();
	}

	public interface IFilterTermViewModelUI
	{
		void Initialize(IFilterTermViewModel baseFilterVm);
		void InitializeVariableCollection(IFilterDataProvider dataProvider);

		void SetVariableCollectionFilter(System.Predicate<object> filter);
	}
}
