/*
 * Adds to IContextMenuOwner an overload that also takes the sender. This lets the built menu
 * depend on which source asked for it.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IMultipleContextMenuOwner : IContextMenuOwner
	{
		Task<IBarViewModel> GenerateContextMenu(object sender, CancellationToken cancellationToken);
	}
}
