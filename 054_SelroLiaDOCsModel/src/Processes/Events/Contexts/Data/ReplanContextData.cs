/*
 * Carries the context data for replanning an exception mail task or an exception assignment: the
 * state and active action come from the old task's data, and the replacement task is kept beside
 * them.
 */
using System;

using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.References.Assignments;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	public class ReplanContextData : ExitStateContextData
	{
		/// <summary>
		/// Defaults to true.
		/// </summary>
		public bool ShowDialog { get; set; } = true;

		/// <summary>
		/// A null old task passes nulls to the base constructor; only the new task is required, and
		/// a null one throws ArgumentNullException.
		/// </summary>
		public ReplanContextData(ProcessMailTask newMailTask, ExceptionMailTask mailTask)
			: base(mailTask?.Data.State, mailTask?.Data.ActiveAction)
		{
			NewMailTask = newMailTask ?? throw new ArgumentNullException(nameof(newMailTask));
		}

		public ReplanContextData(ProcessAssignmentReferenceObject newAssignment, ExceptionProcessAssignmentReferenceObject assignment)
			: base(assignment?.Data.State, assignment?.Data.ActiveAction)
		{
			NewAssignment = newAssignment ?? throw new ArgumentNullException(nameof(newAssignment));
		}

		public ProcessMailTask NewMailTask { get; }

		public ProcessAssignmentReferenceObject NewAssignment { get; }
	}
}
