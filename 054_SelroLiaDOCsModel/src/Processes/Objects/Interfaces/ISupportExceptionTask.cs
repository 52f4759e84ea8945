/*
 * Splits the actions a user can take on a process task, mostly exception tasks, into small
 * capability interfaces. Each one derives from ISupportTask, which gives any handler the
 * connection, the mail data and the attachment objects. Each then adds its own action, and every
 * action returns a bool. What an object can do is set by which of these interfaces it implements.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.ReferenceTables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.Objects;
using SelroLia.DOCs.Model.References.Artifacts;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Templates;
using SelroLia.DOCs.Model.References.Structures;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;

using Exception = System.Exception;

namespace SelroLia.DOCs.Model.Processes.Objects.Interfaces
{
	public interface ISupportTask
	{
		ServerConnection Connection { get; }
		ProcessMailData Data { get; }
		IEnumerable< ObjectInfo > AttachmentObjects { get; }
	}

	public interface ISupportCompleteExceptionTask : ISupportTask
	{
		bool Complete();
	}

	public interface ISupportCompleteWithDecisionExceptionTask : ISupportTask
	{
		bool Complete( ProcessTaskDecisionData solutionData);
	}

	public interface ISupportRetryWithDecisionExceptionTask : ISupportTask
	{
		bool Retry( ProcessTaskDecisionData solutionData );
	}

	public interface ISupportIgnoreExceptionTask : ISupportTask
	{
		bool Ignore();
	}

	public interface ISupportIgnoreWithDecisionExceptionTask : ISupportTask
	{
		bool Ignore( ProcessTaskDecisionData solutionData );
	}

	public interface ISupportTerminateExceptionTask : ISupportTask
	{
		/// <summary>
		/// The comment is optional and defaults to null.
		/// </summary>
		bool Terminate( string comment = null );
	}

	public interface ISupportReplanExceptionMailTask : ISupportTask
	{
		/// <summary>
		/// Both Replan forms take the replacement, either a new mail task or a new process
		/// assignment, along with decision data that defaults to null.
		/// </summary>
		bool Replan( ProcessMailTask newMailTask, ProcessTaskDecisionData solutionData = null );
	}

	public interface ISupportReplanExceptionProcessAssignment : ISupportTask
	{
		bool Replan( ProcessAssignmentReferenceObject newAssignment, ProcessTaskDecisionData solutionData = null );
	}

	/// <summary>
	/// Offers two completion paths: by comment, or by passing changes to the process variables and
	/// to the local variables as separate collections.
	/// </summary>
	public interface ISupportMacroTask : ISupportTask
	{
		bool CompleteTask( string comment );
		bool Complete(
			ProcessVariableCollection variableChanges,
			ProcessVariableCollection localVariableChanges
		);
	}

	public interface ISupportRunSubprocessTask : ISupportTask
	{
		bool Complete( CreateProcessContext context );
	}
}
