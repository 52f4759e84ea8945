/*
 * A grid view model whose contents are set from an object array.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IArrayViewModel : IGridViewModel
	{
		void SetValues(object[] values);
	}
}
