/*
 * Returns a Filter on request and offers a way to close its editor.
 */
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IFilterSource
	{
		Filter GetFilter();
		void CloseEditor();
	}
}
