/*
 * Mail item actions on top of read-state changes: reply, reply all and forward each pair a
 * synchronous Can check with an async action returning bool, while categories are set or cleared
 * with no check.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Mail;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail;

public interface ISupportMailItemActions : ISupportChangeReadState
{
	bool CanReply();
	Task<bool> Reply(CancellationToken token);
	bool CanReplyAll();
	Task<bool> ReplyAll(CancellationToken token);
	bool CanForward();
	Task<bool> Forward(CancellationToken token);
	Task<bool> SetCategory(MailCategory category, CancellationToken token);
	Task<bool> ClearCategories(CancellationToken token);
}
