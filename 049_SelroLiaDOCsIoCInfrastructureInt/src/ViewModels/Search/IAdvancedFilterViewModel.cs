/*
 * Adds a settable IsAdvancedMode flag to a filter view model.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IAdvancedFilterViewModel : IFilterViewModel
	{
		bool IsAdvancedMode { get; set; }
	}
}
