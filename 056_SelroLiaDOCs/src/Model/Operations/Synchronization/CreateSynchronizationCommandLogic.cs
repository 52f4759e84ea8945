/*
 * Provides the "add synchronization" command. It passes all selected elements to a dialog and
 * keeps the dialog's same-dates choice in a field. It then hands the returned pairs to
 * CreateObjectOnSyncLogic with fromSupervisor false. GetSynchronizedObjects must run before DoWork
 * on the same instance, because DoWork reads the flag that only GetSynchronizedObjects sets.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.Operations.Synchronization.SyncObject;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.References.Dependencies;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
	public class CreateSynchronizationCommandLogic : ISynchronizationCommandLogic
	{
		/// <summary>
		/// Holds the dialog's same-dates choice between GetSynchronizedObjects and DoWork. It stays
		/// false until a dialog result sets it.
		/// </summary>
		private bool _sameDates;

		public readonly IDialogService DialogService;
		public interface IDialogService
		{
			DialogResult Show(ProjectElement[] elements);
		}

		/// <summary>
		/// Bundles the pairs chosen in the dialog with the flag that later sets UseDelay on new
		/// synchronization dependencies.
		/// </summary>
		public class DialogResult
		{
			public readonly SynchronizationObject[] SynchronizationObjects;
			public readonly bool SameDates;

			public DialogResult(SynchronizationObject[] synchronizationObjects, bool sameDates)
			{
				SynchronizationObjects = synchronizationObjects;
				SameDates = sameDates;
			}
		}

		public CreateSynchronizationCommandLogic(IDialogService dialogService)
		{
			DialogService = dialogService;
		}

		public string Name => Texts.AddSynchronization;

		public IconImage Icon => IconImage.Get("Preferences");

		public string IconName => "Preferences";

		public SelroLia.DOCs.Model.Types.ProjectAccesses Access => SelroLia.DOCs.Model.Types.ProjectAccesses.Synchronization;

		/// <summary>
		/// No filtering: every selected element is offered to the dialog.
		/// </summary>
		public IEnumerable<ProjectElement> GetSynchronizedElements(IEnumerable<ProjectElement> selectedElements, IUserInteractionService userInteractionService)
		{
			return selectedElements;
		}

		public IEnumerable<SynchronizationObject> GetSynchronizedObjects(IEnumerable<ProjectElement> synchronizedElements)
		{
			var result = DialogService.Show(synchronizedElements.ToArray());

			// A null dialog result resets the flag to false and makes the method return null
			// instead of pairs.
			_sameDates = result?.SameDates ?? false;

			return result?.SynchronizationObjects;
		}

		public void DoWork(ProjectManager projectManager, IEnumerable<SynchronizationObject> synchronizedObjects, IWaitingService waitingService, ISynchronizationLogger logger, IUserInteractionService userInteractionService)
		{
			// Copies the pairs into an array because CreateObjectOnSyncLogic writes new linked
			// elements back into them.
			CreateObjectOnSyncLogic.DoWork(_sameDates, Texts.SynchronizationCreation, fromSupervisor: false, projectManager, synchronizedObjects.ToArray(), waitingService, logger, userInteractionService);
		}

		/// <summary>
		/// Always enabled, whatever the selection, even an empty one.
		/// </summary>
		public bool IsEnabled(ProjectElement[] selectedObjects)
		{
			return true;
		}

		public void AfterExecute() { }
	}
}
