/*
 * Captures the exit-from-state context for a replan. It extends the base exit data with one
 * serialized string describing what replaces the current work. Each constructor fills
 * ExtendedData, from either a new mail task or a new assignment, after the base constructor has
 * recorded the state and the active action.
 */
using System;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data.Internal
{
	/// <summary>
	/// Внутренний класс.
	/// </summary>
	[Serializable]
	public class ReplanExitStateContextData : ExitUserStateContextData
	{
		/// <inheritdoc />
		public ReplanExitStateContextData()
		{
		}

		/// <inheritdoc />
		public ReplanExitStateContextData(StateObject state, ActiveActionReferenceObject activeAction, ProcessMailTask newMailTask)
			: base(state, activeAction)
		{
			// The check runs after the base constructor, so the state and action are already
			// stored when a null mail task throws.
			if (newMailTask == null)
				throw new ArgumentNullException(nameof(newMailTask));

			// The mail task is wrapped in a ProcessMailTaskData and serialized with the inherited
			// Connection, which is read only after the base constructor has run.
			var extendedData = new Mail.Data.ProcessMailTaskData(newMailTask);
			ExtendedData = ProcessMailTaskExtensions.GetExtendedDataString(Connection, extendedData);
		}

		/// <inheritdoc />
		public ReplanExitStateContextData(StateObject state, ActiveActionReferenceObject activeAction, ProcessAssignmentReferenceObject newAssignment)
			: base(state, activeAction)
		{
			if (newAssignment == null)
				throw new ArgumentNullException(nameof(newAssignment));

			// The assignment produces its own string, and no Connection is passed here.
			ExtendedData = newAssignment.GetExtendedDataString();
		}

		/// <summary>
		/// Данные назначения
		/// </summary>
		public string ExtendedData { get; set; }
	}
}
