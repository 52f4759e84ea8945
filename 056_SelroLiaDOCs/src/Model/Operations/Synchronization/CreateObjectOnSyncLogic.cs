/*
 * Creates the missing counterpart of each synchronization pair, copies the chosen parameters onto
 * the new objects, and then adds hierarchy and synchronization dependencies. All of this is
 * gathered in one save set. DoWork takes the reference from the first non-null element of any
 * pair, then TryRun calls Create, TrySetParameters, TryCreateHierarchyDependencies and
 * TryCreateSyncDependencies in that fixed order. The later steps depend on Create having filled
 * LinkedElement. Project managers of new objects are gathered in a shared list with PreventChanges
 * set true while the work runs, and DoWork's finally block sets it back to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Operations.Synchronization.SyncObject;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.Tasks.Complex;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
	internal static class CreateObjectOnSyncLogic
	{
		/// <summary>
		/// Does nothing when every pair has null source and linked elements, because no reference
		/// can be found. fromSupervisor only decides which global parameter settings
		/// TrySetParameters reads.
		/// </summary>
		public static void DoWork(bool sameDates, string logMessage, bool fromSupervisor, ProjectManager projectManager, SynchronizationObject[] synchronizedObjects, IWaitingService waitingService, ISynchronizationLogger logger, IUserInteractionService userInteractionService)
		{
			var projectManagers = new List<ProjectManager>();
			var reference = synchronizedObjects.SelectMany(x => new[] { x.SourceElement, x.LinkedElement }).SkipNulls().FirstOrDefault()?.Reference;
			if (reference == null)
				return;

			try
			{
				ReferenceObjectSaveSetExtensions.RunWithSaveSet(
				   set =>
				   {
					   // A false result from any step, or from the extra NextStep after a
					   // successful run, cancels every change collected in the set. That final
					   // NextStep gives one more chance to stop before the set is kept.
					   if (!TryRun(sameDates, logMessage, projectManager, synchronizedObjects, waitingService, logger, projectManagers, set, reference, fromSupervisor, userInteractionService) || !waitingService.NextStep())
						   set.CancelChanges();
				   }
			   );
			} 
			finally
			{
				// This runs even if an exception escapes, for example the one TrySetParameters
				// throws. Without it, project managers would stay locked against changes.
				foreach (var pm in projectManagers)
					pm.PreventChanges = false;
			}
		}

		/// <summary>
		/// Stops at the first failing step. The order matters: parameters and hierarchy
		/// dependencies need the LinkedElement objects that Create has just made.
		/// </summary>
		private static bool TryRun(bool sameDates, string logMessage, ProjectManager projectManager, SynchronizationObject[] synchronizedObjects, IWaitingService waitingService, ISynchronizationLogger logger, List<ProjectManager> projectManagers, ReferenceObjectSaveSet set, ProjectManagementReference reference, bool fromSupervisor, IUserInteractionService userInteractionService)
		{
			var created = Create(synchronizedObjects, waitingService, projectManagers, set);
			if (created == null)
				return false;

			if (!TrySetParameters(waitingService, logger, set, reference, fromSupervisor, created, userInteractionService))
				return false;

			if (!TryCreateHierarchyDependencies(created, waitingService, set))
				return false;

			if (!TryCreateSyncDependencies(sameDates, logMessage, projectManager, logger, synchronizedObjects, waitingService, set))
				return false;

			return true;
		}

		private static bool TrySetParameters(IWaitingService waitingService, ISynchronizationLogger logger, ReferenceObjectSaveSet set, ProjectManagementReference reference, bool fromSupervisor, List<SynchronizationObject> created, IUserInteractionService userInteractionService)
		{
			// Keeps only the parameter ids that are checked in the global synchronization
			// settings. Of those, only non-system, visible one-to-one parameters of the reference
			// are used.
			var parametersSettings = SynchronizationParameterCollection.FromGlobalParameter(reference.Connection, fromSupervisor).Where(x => x.IsChecked).Select(x => x.ParameterId).ToHashSet();
			var parameters = reference.ParameterGroup.OneToOneParameters.Where(p => !p.IsSystem && p.IsVisible).Where(p => parametersSettings.Contains(p.Guid)).ToList();
			// Throws instead of returning false, so the objects already added to the set are not
			// cancelled through the normal path.
			if (parameters.Count == 0)
				throw new Exception("Не выбраны параметры для копирования");

			// Builds swapped pairs for the copy, with the new object first and the original source
			// last, and passes them to UpdateParametersLogic.TryUpdate with a fresh StringBuilder.
			var createdRev = created.Select(x => new SynchronizationObject(x.LinkedElement, false, x.SourceElement)).ToList();

			return UpdateParametersLogic.TryUpdate(parameters, set, createdRev, waitingService, logger, new System.Text.StringBuilder(), userInteractionService);
		}

		/// <summary>
		/// Walks every pair given to DoWork, not only newly created ones. A synchronization
		/// dependency is made only when none exists yet, so running it twice adds no duplicates.
		/// For supervisor pairs the linked element is passed first, otherwise the source element
		/// is.
		/// </summary>
		private static bool TryCreateSyncDependencies(bool sameDates, string logMessage, ProjectManager projectManager, ISynchronizationLogger logger, SynchronizationObject[] created, IWaitingService waitingService, ReferenceObjectSaveSet set)
		{
			foreach (var so in created)
			{
				if (!waitingService.NextStep(string.Format(Messages.SyncronizationCreatingFor, so.SourceElement)))
					return false;

				if (!IsLinkedControlPoint(so.SourceElement))
				{
					DependencyObject dependency;

					if (so.IsSupervisor)
					{
						dependency = projectManager.DependencyService
							.GetDependencies(so.LinkedElement?.SystemFields?.Guid, so.SourceElement?.SystemFields?.Guid, DependencyType.Synchronization, DependenciesCollection.MasterAndSlaveTaskOperator.And).OfType<DependencyObject>().FirstOrDefault();
					}
					else
					{
						dependency = projectManager.DependencyService
							.GetDependencies(so.SourceElement?.SystemFields?.Guid, so.LinkedElement?.SystemFields?.Guid, DependencyType.Synchronization, DependenciesCollection.MasterAndSlaveTaskOperator.And).OfType<DependencyObject>().FirstOrDefault();
					}

					if (dependency == null)
					{
						if (so.IsSupervisor)
						{
							dependency = projectManager.DependencyService.CreateDependency(so.LinkedElement, so.SourceElement, DependencyType.Synchronization, true, false) as DependencyObject;
						}
						else
						{
							dependency = projectManager.DependencyService.CreateDependency(so.SourceElement, so.LinkedElement, DependencyType.Synchronization, true, false) as DependencyObject;
						}

						// With sameDates the new dependency gets UseDelay set.
						if (sameDates && dependency != null)
							dependency.UseDelay.Value = true;
						set.Add(dependency);

						logger.LogSynchronizationOperation(logMessage, dependency, !so.IsSupervisor, null);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Adds a hierarchy dependency for each new object through its own project's dependency
		/// service. Objects with no project, or for which no dependency is returned, get none.
		/// </summary>
		private static bool TryCreateHierarchyDependencies(List<SynchronizationObject> created, IWaitingService waitingService, ReferenceObjectSaveSet set)
		{
			foreach (var so in created)
			{
				if (!waitingService.NextStep(string.Format(Messages.SyncronizationCreatingFor, so.SourceElement)))
					return false;

				var hierarchyDependency = so.LinkedElement.Project?.ProjectManager.DependencyService.CreateHierarchyDependencyForNewObject(so.LinkedElement, false);
				if (hierarchyDependency != null)
					set.Add(hierarchyDependency);
			}

			return true;
		}

		/// <summary>
		/// Only pairs with a source but no linked element get a new object, created under the
		/// linked element of the pair's parent. That parent value is read at creation time, so a
		/// parent created in this loop must come before its children in the array. Returns null
		/// when NextStep says stop, and TryRun treats that as failure.
		/// </summary>
		private static List<SynchronizationObject> Create(SynchronizationObject[] synchronizedObjects, IWaitingService waitingService, List<ProjectManager> projectManagers, ReferenceObjectSaveSet set)
		{
			var created = new List<SynchronizationObject>();

			foreach (var so in synchronizedObjects.Where(o => !IsLinkedControlPoint(o.SourceElement)))
			{
				if (so.SourceElement != null && so.LinkedElement == null)
				{
					if (!waitingService.NextStep(string.Format(Messages.SyncronizationCreatingFor, so.SourceElement)))
						return null;

					var sourceElement = so.SourceElement;
					ProjectElement createdObject = sourceElement.Reference.CreateReferenceObject(so.Parent.LinkedElement, sourceElement.Class) as ProjectElement;

					set.Add(createdObject);

					var pm = createdObject.Project?.ProjectManager;
					// Each project manager is recorded once and locked with PreventChanges, so
					// DoWork can unlock it later.
					if (pm != null && !projectManagers.Contains(pm))
					{
						projectManagers.Add(pm);
						pm.PreventChanges = true;
					}

					if (sourceElement.LinkedObject != null)
						createdObject.SetTaskLinkedObject(sourceElement.LinkedObject);

					// Writes the new object back into the caller's pair, so later steps and the
					// caller's array see it.
					so.LinkedElement = createdObject;
					created.Add(so);
				}
			}

			// Linked control points get no copy. Instead they are attached to the parent's
			// counterpart. This runs after all creation, so parents made above are already there.
			// Pairs whose parent has no linked element are skipped.
			var controlPoints = synchronizedObjects.Where(o => IsLinkedControlPoint(o.SourceElement));
			foreach (var cp in controlPoints)
			{
				var parent = cp.Parent.LinkedElement;
				if (parent != null)
				{
					var control = cp.SourceElement as ControlPointReferenceObject;

					parent.Modify(e => e.AddLinkedControlPoints(control));
				}
			}

			return created;
		}

		/// <summary>
		/// A linked control point is a ControlPointReferenceObject with a non-null MasterObject.
		/// Any other element, including null, gives false.
		/// </summary>
		private static bool IsLinkedControlPoint(ProjectElement projectElement)
		{
			return projectElement is ControlPointReferenceObject && ((ControlPointReferenceObject)projectElement).MasterObject != null;
		}
	}
}
