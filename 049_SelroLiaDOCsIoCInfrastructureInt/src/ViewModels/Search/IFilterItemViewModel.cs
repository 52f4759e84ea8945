/*
 * Exposes a filter item's FilterItemType and the TermGroupItem behind it.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Search;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IFilterItemViewModel
	{
		FilterItemType Type { get; }
		TermGroupItem TermGroupItem { get; }
	}
}
