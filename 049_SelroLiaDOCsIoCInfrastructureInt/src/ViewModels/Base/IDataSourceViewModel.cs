/*
 * View model for a data source. It combines layout, initialization, view services, a default
 * command, read-only support and reload support. It exposes its search provider, loading flag,
 * columns, data collection and drag-and-drop helper. IBaseUICollection points back to it through
 * DataSourceViewModel.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
	public interface IDataSourceViewModel : ILayoutViewModel, IViewModelWithInitialization, ISupportViewServices, ISupportDefaultCommand,
		ISupportReadOnly, ISupportDataSourceReload
	{
		ISearchProviderViewModel SearchProvider { get; }

		bool IsDataLoading { get; }

		IColumnsCollection Columns { get; }

		IBaseUICollection DataSource { get; }

		IDragDropHelper DragDropHelper { get; }
	}
}
