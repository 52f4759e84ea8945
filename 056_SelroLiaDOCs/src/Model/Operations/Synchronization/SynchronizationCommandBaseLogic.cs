/*
 * Builds a deferred synchronization run for a set of selected project elements. A logic object
 * first filters the elements and then picks the objects to synchronize. Only if both steps return
 * something does this code hand back a callback, which runs the logic's work as one undo operation
 * and returns true. A null return means there is nothing to run. A shared filter keeps elements
 * that have supervisors or subordinates and tells the user when the selection is empty or contains
 * elements that cannot be edited.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Operations.Common;
using ProjectElement = SelroLia.DOCs.References.ProjectManagement.ProjectElement;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
	public static class SynchronizationCommandBaseLogic
	{
		/// <summary>
		/// The calls run in a fixed order: the element filter and the object selection (which may
		/// open a dialog) run now, and DoWork runs only when the returned callback is invoked.
		/// </summary>
		public static Func<IWaitingService, bool> Execute(ProjectElement[] selectedObjects, ISynchronizationCommandLogic logic, ISynchronizationLogger logger, IUserInteractionService userInteractionService)
		{
			var synchronizedElements = GetSynchronizedElements(selectedObjects, logic, userInteractionService)?.ToArray();
			if (synchronizedElements == null || !synchronizedElements.Any())
				return null;

			var synchronizedObjects = logic.GetSynchronizedObjects(synchronizedElements)?.ToArray();
			if (synchronizedObjects == null || !synchronizedObjects.Any())
				return null;

			// The project manager and undo manager come from the first element only; the array is
			// known to be non-empty here because of the check above.
			var projectManager = synchronizedElements.First().Project.ProjectManager;
			var undoManager = synchronizedElements.First().Reference.UndoManager;

			return x =>
			{
				// The whole DoWork call is recorded as a single undo step named after the logic.
				undoManager.RunOperationWithUndo(logic.Name,
					() => logic.DoWork(projectManager, synchronizedObjects, x, logger, userInteractionService));
				return true;
			};
		}

		private static IEnumerable<ProjectElement> GetSynchronizedElements(ProjectElement[] selectedElements, ISynchronizationCommandLogic logic, IUserInteractionService userInteractionService)
		{
			// An empty selection shows the no-access warning instead of being passed on to the
			// logic.
			if (selectedElements.Length == 0)
			{
				ShowNoAccessMessage(logic, userInteractionService);
				return null;
			}
			return logic.GetSynchronizedElements(selectedElements, userInteractionService);
		}

		private static void ShowNoAccessMessage(ISynchronizationCommandLogic logic, IUserInteractionService userInteractionService)
		{
			userInteractionService.ShowWarning(Messages.NoConcreteAccessToImplementOperation
					.FormatWith(logic.Access.GetString(), logic.Name));
		}

		/// <summary>
		/// Keeps each element that has at least one supervisor (when fromSupervisor is true) or
		/// subordinate (otherwise). With checkEditable set, linked elements that cannot be edited
		/// are collected apart and dropped. For example, 3 linked elements with 1 not editable
		/// returns 2 and reports a count of 1.
		/// </summary>
		public static IEnumerable<ProjectElement> GetSynchronizedElements(IEnumerable<ProjectElement> selectedElements, bool fromSupervisor, bool checkEditable, IUserInteractionService userInteractionService)
		{
			var elements = new List<ProjectElement>();
			var cantEditElements = new List<ProjectElement>();
			foreach (var task in selectedElements)
			{
				if (fromSupervisor ? task.GetSupervisors().Any() : task.GetSubordinates().Any())
				{
					if (checkEditable && !task.CanEdit)
						cantEditElements.Add(task);
					else
						elements.Add(task);
				}
			}

			// A message appears when any element was dropped as non-editable or when none remain;
			// if both apply, the two texts are joined with a space. The list is returned even when
			// it is empty.
			if (cantEditElements.Count > 0 || elements.Count == 0)
			{
				var sb = new StringBuilder();
				if (elements.Count == 0)
					sb.Append(Messages.NoSyncronizedObjects);
				if (cantEditElements.Count > 0)
				{
					if (sb.Length > 0)
						sb.Append(" ");
					sb.Append(string.Format(Messages.ObjectsThatCanNotBeEdited, cantEditElements.Count));
				}
				userInteractionService.ShowMessage(sb.ToString(), string.Empty);
			}
			return elements;
		}
	}
}
