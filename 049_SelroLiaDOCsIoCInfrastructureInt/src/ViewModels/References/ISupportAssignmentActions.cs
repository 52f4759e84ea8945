/*
 * Declares assignment actions on top of progress-indicator-with-dialogs support. These cover
 * lifecycle steps such as accept, reject, complete, suspend, resume, cancel and close, plus
 * cloning, comments, subscriptions, linked assignments and attaching to folders. Most return
 * Task<bool>, but Clone and CreateLinkedAssignment return an AssignmentReferenceObject instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References.Assignments;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
	public interface ISupportAssignmentActions : ISupportProgressIndicatorWithDialogs
	{
		Task<bool> Accept(CancellationToken cancellationToken);
		/// <summary>
		/// Reject and the second Complete overload take an untyped context object. The first
		/// Complete overload takes only the token.
		/// </summary>
		Task<bool> Reject(object context, CancellationToken cancellationToken);
		Task<bool> Complete(CancellationToken cancellationToken);
		Task<bool> Complete(object context, CancellationToken cancellationToken);
		Task<bool> Suspend(CancellationToken cancellationToken);
		Task<bool> Resume(CancellationToken cancellationToken);
		Task<bool> Cancel(CancellationToken cancellationToken);
		Task<bool> Close(CancellationToken cancellationToken);
		Task<AssignmentReferenceObject> Clone(CancellationToken cancellationToken);
		Task<bool> Elaborate(CancellationToken cancellationToken);
		/// <summary>
		/// This generic pair lets a caller supply decision logic typed to an
		/// AssignmentReferenceObject subtype. CanExecuteDecision takes a predicate over a
		/// TAssignment array. ExecuteDecision takes a function over that array and an
		/// Action&lt;bool&gt; callback, and that function returns Task&lt;bool&gt;.
		/// </summary>
		bool CanExecuteDecision<TAssignment>(Func<TAssignment[], bool> canExecuteDecision) where TAssignment : AssignmentReferenceObject;
		Task<bool> ExecuteDecision<TAssignment>(Func<TAssignment[], Action<bool>, Task<bool>> executeDecision, CancellationToken cancellationToken) where TAssignment : AssignmentReferenceObject;
		Task<bool> AddComment(CancellationToken cancellationToken);
		Task<bool> Subscribe(CancellationToken cancellationToken);
		Task<bool> Unsubscribe(CancellationToken cancellationToken);
		Task<AssignmentReferenceObject> CreateLinkedAssignment(CancellationToken cancellationToken);
		Task<bool> AttachAssignments(AssignmentFolderReferenceObject folder, CancellationToken cancellationToken);
		Task<bool> DetachAssignments(CancellationToken cancellationToken);
	}
}
