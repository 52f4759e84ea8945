/*
 * Manages the children of composite columns, each addressed by a compositePath array of column
 * settings data. Children can be listed or tested for asynchronously, items can be added or
 * removed, and a synchronous CanAddToComposite check is available. Every asynchronous member takes
 * a cancellation token.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
	public interface ICompositeColumnSettingsProvider
	{
		Task<IBaseColumnSettingsData[]> GetCompositeColumnChildrens(IBaseColumnSettingsData[] compositePath, CancellationToken cancellationToken);
		Task<bool> CompositeColumnHasChildren(IBaseColumnSettingsData[] compositePath, CancellationToken cancellationToken);
		bool CanAddToComposite(IColumnSettings itemToAdd, IBaseColumnSettingsData[] compositePath);
		Task AddToComposite(IColumnSettings itemToAdd, IBaseColumnSettingsData[] compositePath, CancellationToken cancellationToken);
		Task RemoveFromComposite(IBaseColumnSettingsData[] compositePath, CancellationToken cancellationToken);
	}
}
