/*
 * Owner that builds a context menu asynchronously under a cancellation token and can be told to
 * update. IContextMenu holds one as its Owner.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IContextMenuOwner
	{
		Task<IBarViewModel> GenerateContextMenu(CancellationToken cancellationToken);

		void Update();
	}
}
