/*
 * Repository item that returns a selection of reference objects asynchronously. It is given an
 * owning view model and a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IRepositoryItemObjectMatchingListEdit : IRepositoryItem
	{
		Task<ReferenceObject[]> SelectReferenceObjectsAsync(IViewModel owner, CancellationToken cancellationToken);
	}
}
