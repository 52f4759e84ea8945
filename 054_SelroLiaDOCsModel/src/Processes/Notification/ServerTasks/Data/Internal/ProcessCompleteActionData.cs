/*
 * Carries a state context through the process-completion task and, once the process finishes,
 * resets the stored procedure of that process. Deserialization, cache clearing and disposal are
 * forwarded to the wrapped SubData, and OnProcessLoaded hands the loaded process into it, so
 * SubData.Process can be set before ClearDataOnFinish reads the procedure from it.
 */
using JetBrains.Annotations;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal
{
	using Resources = SelroLia.DOCs.Resources.Strings.Texts;

	/// <summary>
	/// Представляет задачу для завершения процесса.
	/// </summary>
	public class ProcessCompleteActionData : BusinessProcessContextData
	{
		public ProcessCompleteActionData()
		{
		}

		public ProcessCompleteActionData([NotNull] StateContextData data) : base(data)
		{
			SubData = data;
		}

		public StateContextData SubData { get; set; }

		#region Методы

		/// <inheritdoc />
		protected internal override void OnDeserialized(ServerConnection connection)
		{
			base.OnDeserialized(connection);
			SubData?.OnDeserialized(connection);
		}

		/// <inheritdoc />
		protected override void OnProcessLoaded(ProcessReferenceObject process)
		{
			// Only a process with the same Guid is handed on; for any other process SubData keeps
			// whatever reference it already had.
			if (SubData != null && SubData.ProcessGuid == process.Guid)
				SubData.Process = process;
		}

		/// <summary>
		/// Returns false when there is no procedure or it cannot be checked out; otherwise it
		/// checks the procedure out, checks it back in and clears its recycle bin, then returns
		/// true.
		/// </summary>
		internal bool ClearDataOnFinish()
		{
			var procedure = SubData?.Process?.StorageProcedure;

			if (procedure == null)
				return false;

			// A checkout held by another user is undone first when allowed, so that CanCheckOut
			// below can become true.
			if (procedure.IsCheckedOut && !procedure.IsCheckedOutByCurrentUser && procedure.CanUndoCheckOut)
				procedure.UndoCheckOut();

			if (!procedure.CanCheckOut)
				return false;

			procedure.CheckOut(true);
			Desktop.Desktop.CheckIn(procedure, Resources.BusinessProcessesText, false);
			Desktop.Desktop.ClearRecycleBin(procedure);
			return true;
		}

		/// <inheritdoc />
		protected internal override void ClearDataCache(bool unregisterData)
		{
			base.ClearDataCache(unregisterData);
			SubData?.ClearDataCache(unregisterData);
		}

		/// <inheritdoc />
		protected override void OnDisposing(bool disposing)
		{
			base.OnDisposing(disposing);
			SubData?.Dispose();
			SubData = null;
		}

		#endregion
	}
}
