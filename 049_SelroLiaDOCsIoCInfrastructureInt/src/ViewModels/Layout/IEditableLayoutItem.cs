/*
 * Layout item whose changes can be applied or cancelled asynchronously, with a synchronous
 * confirmation check.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Layout
{
	public interface IEditableLayoutItem
	{
		Task ApplyChanges(CancellationToken cancellationToken);

		Task CancelChanges(CancellationToken cancellationToken);

		bool ConfirmChanges();
	}
}
