/*
 * Recreates dependencies between linked tasks. Elements that have synchronized objects are shown
 * in a dialog, which returns those objects together with the dependency entries to copy. DoWork
 * first deletes the existing dependencies of entries that have a master. It then copies each entry
 * without substitutes onto the tasks it maps to and logs both ends. The dialog result is kept in a
 * field between GetSynchronizedObjects and DoWork, so both must be called in that order on the
 * same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;
using SynchronizationObject = SelroLia.DOCs.Model.Operations.Synchronization.SyncObject.SynchronizationObject;
using SynchronizationDependencyObject = SelroLia.DOCs.Model.Operations.Synchronization.SyncObject.SynchronizationDependencyObject;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
	public class SynchronizeDependenciesCommandLogic : ISynchronizationCommandLogic
	{
		public interface IDialogService
		{
			DialogResult Show(ProjectElement[] elements);
		}

		/// <summary>
		/// These four fields are left out of the copy because DoWork sets the tasks and projects of
		/// the new dependency itself.
		/// </summary>
		private static readonly Guid[] _skipParameters = new[]
		{
			DependencyObject.FieldKeys.MasterProject,
			DependencyObject.FieldKeys.SlaveProject,
			DependencyObject.FieldKeys.MasterTask,
			DependencyObject.FieldKeys.SlaveTask
		};

		public readonly IDialogService DialogService;

		/// <summary>
		/// Set by GetSynchronizedObjects and read by DoWork; it stays null until the dialog returns
		/// a result.
		/// </summary>
		private SynchronizationDependencyObject[] _syncDependencies;

		public SynchronizeDependenciesCommandLogic(IDialogService dialogService)
		{
			DialogService = dialogService;
		}

		public class DialogResult
		{
			public readonly SynchronizationObject[] SynchronizationObjects;
			public readonly SynchronizationDependencyObject[] SynchronizationDependencyObjects;

			public DialogResult(SynchronizationObject[] synchronizationObjects, SynchronizationDependencyObject[] synchronizationDependencyObjects)
			{
				SynchronizationObjects = synchronizationObjects;
				SynchronizationDependencyObjects = synchronizationDependencyObjects;
			}
		}

		public string Name => Texts.SynchronizationOfDependencies;

		public IconImage Icon => IconImage.Get(IconName);

		public string IconName => "Preferences";

		public ProjectAccesses Access => ProjectAccesses.Parameters;

		/// <summary>
		/// The filter is lazy and only runs when enumerated; unlike the parameter command, it shows
		/// no messages.
		/// </summary>
		public IEnumerable<ProjectElement> GetSynchronizedElements(IEnumerable<ProjectElement> selectedElements, IUserInteractionService userInteractionService)
		{
			foreach (var task in selectedElements)
			{
				if (task.GetSynchronizedObjects().Any())
					yield return task;
			}
		}

		public IEnumerable<SynchronizationObject> GetSynchronizedObjects(IEnumerable<ProjectElement> synchronizedElements)
		{
			// A null dialog result gives a null return, which makes Execute return no callback.
			var result = DialogService.Show(synchronizedElements.ToArray());
			if (result == null)
				return null;
			_syncDependencies = result.SynchronizationDependencyObjects;
			return result.SynchronizationObjects;
		}

		public void DoWork(ProjectManager projectManager, IEnumerable<SynchronizationObject> synchronizedObjects, IWaitingService waitingService, ISynchronizationLogger logger, IUserInteractionService userInteractionService)
		{
			projectManager.RunOperationWithPreventingChanges(() =>
			{
				var processedCount = 0;
				var totalCount = _syncDependencies.Length;

				// Deletion pass: a cancel here returns from the whole operation before any copy is
				// made.
				foreach (var dependency in _syncDependencies.Where(c => c.Master != null))
				{
					if (!waitingService.NextStep(Texts.DependencyDeleting))
						return;
					dependency.Master.Dependency.Delete();
				}

				// Copy pass: the counter advances for every entry, including skipped ones that
				// have substitutes, so "3/10" shows the position in the full list. A cancel stops
				// the loop, and copies already committed remain.
				foreach (var dependency in _syncDependencies)
				{
					if (!waitingService.NextStep($"{Texts.SynchronizationOfDependencies} {++processedCount}/{totalCount}"))
						break;
					// Only entries with no substitutes are copied.
					if (dependency.Substitutes == null)
					{
						var fromElement = projectManager.GetProjectElement(dependency.From);
						var toElement = projectManager.GetProjectElement(dependency.To);

						// If either task does not resolve to a project element, the entry is
						// skipped and nothing is logged.
						if (fromElement != null && toElement != null)
						{
							using (var set = projectManager.DependencyService.DependenciesReference.CopyReferenceObject(dependency.Dependency, null, dependency.Dependency.Class, false, _skipParameters))
							{
								// If the set has no new DependencyObject for the source,
								// EndChanges still runs without the task and project links being
								// set.
								if (set.GetNewObject(dependency.Dependency) is DependencyObject dependencyObject)
								{
									dependencyObject.MasterTask.Value = dependency.From;
									dependencyObject.SlaveTask.Value = dependency.To;
									dependencyObject.MasterProject.Value = fromElement.Project.SystemFields.Guid;
									dependencyObject.SlaveProject.Value = toElement.Project.SystemFields.Guid;
								}

								// EndChanges commits the copy; the using block then disposes the
								// set.
								set.EndChanges();
							}

							// Each copy writes two log entries: one pairs the original master task
							// with the new from element, the other pairs the original slave task
							// with the new to element. fromSupervisor is always true here, and no
							// save set is passed, so each entry commits immediately.
							logger.LogSynchronizationOperation(Texts.SynchronizationOfDependencies, projectManager.Project.Reference.Find(dependency.Dependency.MasterTask) as ProjectElement, fromElement, true);
							logger.LogSynchronizationOperation(Texts.SynchronizationOfDependencies, projectManager.Project.Reference.Find(dependency.Dependency.SlaveTask) as ProjectElement, toElement, true);
						}
					}
				}
			});
		}

		public bool IsEnabled(ProjectElement[] selectedObjects)
		{
			// The command is enabled when any selected element has at least one synchronized
			// object.
			return selectedObjects.Any(x => x.GetSynchronizedObjects().Any());
		}

		public void AfterExecute()
		{
		}
	}
}
