/*
 * Context menu that holds a bar view model and a settable owner. It loads commands asynchronously
 * for the focused object.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
	public interface IContextMenu
	{
		IBarViewModel Menu { get; }

		IContextMenuOwner Owner { get; set; }

		Task LoadCommands(object focusedObject, CancellationToken cancellationToken);
	}
}
