/*
 * Stores search view settings: a search history list, filter text, a filter-mode flag and a query
 * string.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
	public interface ISearchViewTypeSettingsData
	{
		List<string> SearchHistory { get; set; }
		string Filter { get; set; }
		bool IsFilterMode { get; set; }
		string Query { get; set; }
	}
}
