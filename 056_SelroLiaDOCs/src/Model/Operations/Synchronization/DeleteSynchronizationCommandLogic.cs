/*
 * Provides the "remove synchronization" command. Only selected elements that already have
 * synchronized objects are offered, and a message is shown when none do. The pairs picked in the
 * dialog are then processed one by one in DoWork. Each pair is logged and then has its
 * synchronization dependency deleted, and the loop stops as soon as the waiting service asks to
 * stop.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.Operations.Synchronization.SyncObject;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.References.Dependencies;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
	public class DeleteSynchronizationCommandLogic : ISynchronizationCommandLogic
	{
		/// <summary>
		/// Returns the pairs the user chose to remove for the given elements.
		/// </summary>
		public readonly IDialogService DialogService;
		public interface IDialogService
		{
			SynchronizationObject[] Show(ProjectElement[] elements);
		}

		public DeleteSynchronizationCommandLogic(IDialogService dialogService)
		{
			DialogService = dialogService;
		}

		public string Name => Texts.RemoveSynchronization;

		public IconImage Icon => IconImage.Get("Preferences");

		public string IconName => "Preferences";

		public ProjectAccesses Access => ProjectAccesses.Synchronization;

		/// <summary>
		/// Keeps only elements with at least one synchronized object. For example, if two of three
		/// selected elements have none, only one is passed on. An empty result still returns an
		/// empty list, after telling the user.
		/// </summary>
		public IEnumerable<ProjectElement> GetSynchronizedElements(IEnumerable<ProjectElement> selectedElements, IUserInteractionService userInteractionService)
		{
			var elements = new List<ProjectElement>();

			foreach (var element in selectedElements)
			{
				if (element.GetSynchronizedObjects().Any())
					elements.Add(element);
			}

			if (elements.Count == 0)
				userInteractionService.ShowMessage(Messages.NoSyncronizedObjects, string.Empty);

			return elements;
		}

		public IEnumerable<SynchronizationObject> GetSynchronizedObjects(IEnumerable<ProjectElement> synchronizedElements)
		{
			return DialogService.Show(synchronizedElements.ToArray());
		}

		public void DoWork(ProjectManager projectManager, IEnumerable<SynchronizationObject> synchronizedObjects, IWaitingService waitingService, ISynchronizationLogger logger, IUserInteractionService userInteractionService)
		{
			// Each pair is logged before its dependency is deleted. Stopping in NextStep ends the
			// loop, and pairs handled earlier are not revisited.
			foreach (var so in synchronizedObjects)
			{
				if (!waitingService.NextStep(string.Format(Messages.SyncronizationRemovingBetween, so.SourceElement, so.LinkedElement)))
					return;

				logger.LogSynchronizationOperation(Texts.SynchronizationDeletion, so.SourceElement, so.LinkedElement, !so.IsSupervisor, null);

				// The argument order of DeleteDependency depends on IsSupervisor: supervisor pairs
				// pass the source element first, other pairs pass the linked element first.
				if (so.IsSupervisor)
				{
					projectManager.DependencyService.DeleteDependency(so.SourceElement, so.LinkedElement, DependencyType.Synchronization);
				}
				else
				{
					projectManager.DependencyService.DeleteDependency(so.LinkedElement, so.SourceElement, DependencyType.Synchronization);
				}
			}
		}

		/// <summary>
		/// Enabled when at least one selected element has synchronized objects. An empty selection
		/// gives false.
		/// </summary>
		public bool IsEnabled(ProjectElement[] selectedObjects)
		{
			return selectedObjects.Any(x => x.GetSynchronizedObjects().Any());
		}

		public void AfterExecute() { }
	}
}
