/*
 * Writes synchronization log entries into a dedicated reference, used only if the server catalog
 * lists it with normal activity status; otherwise every logging call returns without doing
 * anything. TryInit must run before logging.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectSynchronizationLog;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
	public class SynchronizationLogger : ISynchronizationLogger
	{
		private ProjectSynchronizationLogReference _logReference;

		public void TryInit(ServerConnection connection)
		{
			// Once a reference has been found, later calls skip the lookup; while it is still
			// null, each call tries again.
			if (_logReference == null)
			{
				var logReferenceInfo = connection.ReferenceCatalog.Find(ProjectSynchronizationLogReference.ReferenceId);
				if (logReferenceInfo != null && logReferenceInfo.ActivityStatus == GroupActivityStatus.Normal)
					_logReference = logReferenceInfo.CreateReference() as ProjectSynchronizationLogReference;
			}
		}

		public void LogSynchronizationOperation(string name, DependencyObject dependency, bool fromSupervisor, ReferenceObjectSaveSet saveSet = null)
		{
			if (_logReference == null)
				return;

			var logObject = _logReference.CreateReferenceObject(name, dependency, fromSupervisor);
			if (logObject != null)
			{
				// With a save set, the entry joins the batch and is committed or canceled along
				// with it; without one, EndChanges commits it at once.
				if (saveSet != null)
					saveSet.Add(logObject);
				else
					logObject.EndChanges();
			}
		}

		public void LogSynchronizationOperation(string name, ProjectElement task1, ProjectElement task2, bool fromSupervisor, ReferenceObjectSaveSet saveSet = null)
		{
			if (_logReference == null)
				return;

			var logObject = _logReference.CreateReferenceObject(name, task1, task2, fromSupervisor);
			if (logObject != null)
			{
				if (saveSet != null)
					saveSet.Add(logObject);
				else
					logObject.EndChanges();
			}
		}
	}
}
