/*
 * Adds a settable IsAdvancedMode flag to a filter data provider.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IAdvancedFilterDataProvider : IFilterDataProvider
	{
		bool IsAdvancedMode { get; set; }
	}
}
