/*
 * Task actions for mail tasks, with progress indication and a dialog owner window. Accept, reject,
 * complete, suspend, restore, replan, delegate, cancel and remove each pair a synchronous Can
 * check with an async method returning bool; reject and complete also have overloads that take a
 * context object.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.Mail;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail;

public interface ISupportTaskActions: ISupportProgressIndicatorWithDialogs, IDialogOwnerWindowSource
{
	/// <summary>
	/// The caller passes a predicate over an array of TMailTask; the delegate passed to
	/// ExecuteDecision also gets an Action of bool and returns a Task of bool.
	/// </summary>
	bool CanExecuteDecision<TMailTask>(Func<TMailTask[], bool> canExecuteDecision) where TMailTask : MailTask;

	Task<bool> ExecuteDecision<TMailTask>(Func<TMailTask[], Action<bool>, Task<bool>> executeDecision, CancellationToken cancellationToken)
		where TMailTask : MailTask;

	bool CanAccept();
	Task<bool> Accept(CancellationToken cancellationToken);

	bool CanReject();
	Task<bool> Reject(CancellationToken cancellationToken);
	Task<bool> Reject(object context, CancellationToken cancellationToken);

	bool CanComplete();
	Task<bool> Complete(CancellationToken cancellationToken);
	Task<bool> Complete(object context, CancellationToken cancellationToken);

	bool CanSuspend();
	Task<bool> Suspend(CancellationToken cancellationToken);

	bool CanRestore();
	Task<bool> Restore(CancellationToken cancellationToken);

	bool CanReplan();
	Task<bool> Replan(CancellationToken cancellationToken);

	bool CanDelegate();
	Task<bool> Delegate(CancellationToken cancellationToken);

	bool CanCancel();
	Task<bool> Cancel(CancellationToken cancellationToken);

	bool CanRemove();
	Task<bool> Remove(CancellationToken token);
}
