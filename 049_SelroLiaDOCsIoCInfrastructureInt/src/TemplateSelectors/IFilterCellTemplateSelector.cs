/*
 * Maps a filter item view model to the repository item used for its cell, returned as an
 * IRepositoryItem.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.TemplateSelectors
{
	public interface IFilterCellTemplateSelector
	{
		IRepositoryItem GetRepositoryItem(IFilterItemViewModel uiObject);
	}
}
