/*
 * Declares filter column contracts for each UI. The Avalonia one returns an edit cell template and
 * is initialized from a base column. The WPF one returns a cell template selector, and both return
 * plain object.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.Search;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IFilterColumnViewModelAvalonia
	{
		object GetEditCellTemplate(FilterItemParameter parameter, IFilterDataProvider dataProvider);
		void Initialize(IColumnViewModelAvalonia baseColumnViewModel);
	}

	public interface IFilterColumnViewModelWpf
	{
		object GetCellTemplateSelector(FilterItemParameter parameter, IFilterDataProvider dataProvider);
	}
}
