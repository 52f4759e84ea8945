/*
 * Adds message removal: one Can check is shared by a normal and a permanent async removal.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail;

public interface ISupportMessageActions : ISupportMailItemActions
{
	bool CanRemoveMessages();
	Task<bool> RemoveMailMessages(CancellationToken token);
	Task<bool> RemovePermanentlyMailMessage(CancellationToken token);
}
