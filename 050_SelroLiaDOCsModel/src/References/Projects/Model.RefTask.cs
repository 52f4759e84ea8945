/*
 * Models a project task that keeps typed links to its parent (driving) tasks, each with a link
 * type and a delay, plus an exception raised when the user refuses to drop a link that fails its
 * check. AddNewLink rejects duplicate and cyclic links, pushes this task's dates forward with
 * MoveObjectByLink, then creates the link record through AddLinkToParentObject, all inside one
 * save set and, when needed, one undo block. Cycle detection relies on
 * GetAllDrivingTaskIdentifiers, which walks parent links and child tasks while collecting ids.
 * UpdatePositionByTask reapplies the links from one parent task, and CheckTaskPosition deletes
 * failing links after a dialog. OnBeginChanges repoints links to copied parents when the task is
 * saved through a copy set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Projects
{
	/// <summary>
	/// Holds the parent and child of a link the user chose not to delete; Message fills the
	/// MoveTaskLinkError text with the child first, then the parent.
	/// </summary>
	[Serializable]
	public class MoveTaskException : Exception
	{
		private TaskObject ParentTask
		{
			get;
			set;
		}

		private TaskObject ChildTask
		{
			get;
			set;
		}

		public MoveTaskException(TaskObject parent, TaskObject child)
		{
			ParentTask = parent;
			ChildTask = child;
		}

		public override string Message
		{
			get { return string.Format(Strings.Messages.MoveTaskLinkError, ChildTask, ParentTask); }
		}
	}

	public class TaskObject : BaseTaskObject
	{
		#region Конструкторы

		internal TaskObject(ProjectReference reference) : base(reference)
		{
		}

		#endregion

		#region Поля

		internal static class TaskFields
		{
			/// <summary>
			/// Id of the to-many link that holds this task's links to its parent tasks; the same id
			/// is looked up in the swapped direction to find links where this task is the parent.
			/// </summary>
			public static readonly Guid ParentTasks = new Guid("ceb5f9b8-d7ea-4066-82bd-677dbede4ff2");
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Возвращает все привязки других заданий по родительскому объекту
		/// </summary>
		public ReferenceObjectCollection ParentTasksList
		{
			get { return Links.ToMany[TaskFields.ParentTasks].Objects; }
		}

		public ReferenceObjectCollection<TaskLinkReferenceObject> LinksToParentTasks
		{
			get { return Links.ToMany[TaskFields.ParentTasks].Objects as ReferenceObjectCollection<TaskLinkReferenceObject>; }
		}

		/// <summary>
		/// Reads the reversed direction of the parent-task link, so it returns links in which this
		/// task is the parent; when no such link is found it returns an empty list instead of null.
		/// </summary>
		public IEnumerable<TaskLinkReferenceObject> GetLinksFromChild()
		{
			var ptlink = Links.SwappedToMany.Find(TaskFields.ParentTasks);
			return ptlink == null ? new List<TaskLinkReferenceObject>() : ptlink.Objects.OfType<TaskLinkReferenceObject>();
		}

		#endregion

		#region Методы

		/// <summary>
		/// Depth-first walk that shares one list: it adds this task's id, then recurses into every
		/// non-null parent task and every child task. A task whose id is already in the list
		/// returns at once, so cycles and shared ancestors end the walk. Example: if A's parent is
		/// B and B's parent is A, A adds its id and visits B, B adds its id and visits A, and A
		/// finds its own id and stops.
		/// </summary>
		internal IEnumerable<int> GetAllDrivingTaskIdentifiers(List<int> result)
		{
			if (result.Contains(SystemFields.Id))
				return result;

			result.Add(SystemFields.Id);
			ParentTasksList.Clear();
			var parents = ParentTasksList.OfType<TaskLinkReferenceObject>().Select(link => link.ParentTask).ToList();
			foreach (var p in parents)
			{
				if (p != null) p.GetAllDrivingTaskIdentifiers(result);
			}

			foreach (TaskObject childrenTask in Children.RecursiveLoad())
			{
				if (childrenTask != null) childrenTask.GetAllDrivingTaskIdentifiers(result);
			}

			return result;
		}

		private IEnumerable<int> GetAllDrivingTaskIdentifiers()
		{
			List<int> result = new List<int>();
			GetAllDrivingTaskIdentifiers(result);
			return result;
		}

		/// <summary>
		/// Returns true when the link may be made. It returns false if the parent is not a
		/// TaskObject, if the child is null, or if the child's id is already reachable from the
		/// parent, because the new link would then close a loop.
		/// </summary>
		protected bool CheckLinkRecursion(BaseTaskObject parentObject, TaskObject child)
		{
            var task = parentObject as TaskObject;
            if (task == null || child == null)
				return false;

			return !task.GetAllDrivingTaskIdentifiers().Contains(child.SystemFields.Id);
		}

		protected override bool CheckTaskPosition()
		{
			// The failing links are collected into a list before any are deleted, so the deletions
			// do not change the sequence being walked.
			var lincksToRemove = LinksToParentTasks.OfType<TaskLinkReferenceObject>().Where(link => !link.Check()).ToList();
			foreach (var l in lincksToRemove)
			{
				// If the dialog returns false, the exception ends the whole check, and links
				// already deleted in earlier passes stay deleted.
				if (!Reference.ShowErrorLinkDialog(l))
					throw new MoveTaskException(l.ParentTask, l.ChildTask);

				using (EditSession es = new EditSession(this))
				{
					l.Delete();
					es.EndChanges();
				}
			}

			return true; 
		}

		/// <summary>
		/// Only pushes the destination later to satisfy the link and never pulls it earlier. The
		/// target time comes from CalcSummTime using the source time and the delay. The destination
		/// joins the save set only when it actually moves. Returns false only when either task is
		/// null.
		/// </summary>
		protected bool MoveObjectByLink(BaseTaskObject source, BaseTaskObject destination,  TaskLinkType linkType, int delay, ReferenceObjectSaveSet saveSet)
		{
			if (source == null || destination == null)
				return false;

			var interval = destination.DateTimeInterval;
			switch (linkType)
			{
				case TaskLinkType.FinishToStart:
				{
					// Finish-to-start passes delay + 1, so with a delay of 0 the offset passed is
					// 1 rather than 0.
					var sttime = destination.CalcSummTime(source.EndTime, delay + 1);
					if (sttime > interval.StartTime)
					{
						destination.AddToSaveSet(saveSet);
						destination.MoveStartTimeTo(sttime);
					}
					break;
				}
				case TaskLinkType.FinishToFinish:
				{
					var fitime = destination.CalcSummTime(source.EndTime, delay);
					if (fitime > interval.EndTime)
					{
						destination.AddToSaveSet(saveSet);
						destination.MoveEndTimeTo(fitime);
					}
					break;
				}
				case TaskLinkType.StartToStart:
				{
					var sstime = destination.CalcSummTime(source.StartTime, delay);
					if (sstime > interval.StartTime)
					{
						destination.AddToSaveSet(saveSet);
						destination.MoveStartTimeTo(sstime);
					}
					break;
				}
				case TaskLinkType.StartToFinish:
				{
					var sftime = destination.CalcSummTime(source.StartTime, delay);
					// The end is compared with one day added and then set to the target minus one
					// day: with a target of day 10, an end earlier than day 9 is moved to day 9.
					if (sftime > interval.EndTime.AddDays(1))
					{
						destination.AddToSaveSet(saveSet);
						destination.MoveEndTimeTo(sftime.AddDays(-1));
					}
					break;
				}
			}
			return true;
		}

		/// <summary>
		/// Добавить связь с другим заданием
		/// </summary>
		/// <param name="source">Любое задание</param>
		/// <param name="linkType">Тип формируемой привязки</param>
		/// <param name="delay">Величина задержки</param>
		public bool AddNewLink(TaskObject source, TaskLinkType linkType, int delay)
		{
			if (source == null) return false;

			// In desktop mode the task must already be checked out by the current user or be able
			// to be checked out; otherwise nothing is changed.
			if (Reference.ParameterGroup.SupportsDesktop && !IsCheckedOutByCurrentUser && !CanCheckOut)
				return false;

			//Если такая связь с этим заданием уже есть
			foreach (var link in LinksToParentTasks)
			{
				if (link.ParentTask == source && link.LinkType == linkType && link.Delay == delay)
					return false;
			}

			//Если связь вызывает рекурсию
			if (!CheckLinkRecursion(source, this))
				return false;

			// Reuses the task's current save set if it has one, so the date shift and the new link
			// are saved together; the outer catch cancels this set on any failure.
			ReferenceObjectSaveSet mySet = SaveSet ?? new ReferenceObjectSaveSet();
			try
			{
				if (!MoveObjectByLink(source, this, linkType, delay, mySet))
				{
					mySet.CancelChanges();
					return false;
				}

				// An undo block is opened only when none is open and the manager is not saving, so
				// a call made inside the caller's block joins it. The block is cancelled on error
				// and closed on success.
				var isCreatingUndoBlock = HasUndoManager && !UndoManager.BlockOpened && !UndoManager.Saving;
				if (isCreatingUndoBlock)
					UndoManager.StartUndoBlock(string.Format(SelroLia.DOCs.Resources.Strings.Texts.ComplexHierarchyLinkName, source, this));

				try
				{
					AddToSaveSet(mySet);
					var link = AddLinkToParentObject(source, linkType, delay);

					// The save set is committed before UpdateParentObject runs on the new link.
					mySet.EndChanges();
					link.UpdateParentObject();

					if (isCreatingUndoBlock)
						UndoManager.EndUndoBlock();
				}
				catch
				{
					if (isCreatingUndoBlock)
						UndoManager.CancelUndoBlock();
					throw;
				}
			}
			catch
			{
				mySet.CancelChanges();
				throw;
			}

			return true;
		}

		/// <summary>
		/// Добавить связь с родительским заданием
		/// </summary>
		/// <param name="parentObject">Родительское задание</param>
		protected TaskLinkObject AddLinkToParentObject(TaskObject parentObject, TaskLinkType linkType, int delay)
		{
			if (parentObject == null)
				return null;

			// Unlike AddNewLink, this method checks the task out when needed and returns null if
			// checkout is not possible.
			if (Reference.ParameterGroup.SupportsDesktop && !IsCheckedOutByCurrentUser)
			{
				if (CanCheckOut)
					CheckOut();
				else
					return null;
			}

			Reference reference = Links.ToMany[TaskFields.ParentTasks].LinkReference;
			// The link record is created from the first class of the link's reference; if filling
			// it throws, its changes are cancelled and the exception is rethrown.
			var linkedObject = reference.CreateReferenceObject(reference.Classes.AllClasses[0]);

			try
			{
				TaskLinkObject link = new TaskLinkObject(linkedObject, this);
				linkedObject[TaskLinkObject.Fields.LinkType].Value = linkType;
				linkedObject[TaskLinkObject.Fields.Delay].Value = delay;
				link.ParentObject = parentObject;

				linkedObject.EndChanges();

				return link;
			}
			catch
			{
				linkedObject.CancelChanges();
				throw;
			}		
		}

		/// <summary>
		/// Удаляет привязку к родительскому заданию
		/// </summary>
		/// <param name="parent">Родительское задание</param>
		public void RemoveLinkToParentObject(BaseTaskObject parent)
		{
			// Walks a copy of the list so that deleting does not disturb it; every link to the
			// given parent is removed, each in its own edit session.
			foreach (var link in LinksToParentTasks.AsList.ToArray())
			{
				if (link != null && link.ParentTask == parent)
				{
					using (EditSession es = new EditSession(this))
					{
						link.Delete();
						es.EndChanges();
					}
				}
			}
		}

		/// <summary>
		/// Обновить позицию задания согласно переданному заданию
		/// </summary>
		/// <param name="task">Задание, согласно которому обновится позиция текущего задания</param>
		public void UpdatePositionByTask(BaseTaskObject task)
		{
			foreach (var link in LinksToParentTasks)
			{
				if (link == null || link.ParentTask != task)
					continue;
				// Passes the moving task's save set, so this task's date change is saved together
				// with it.
				MoveObjectByLink(task, this, link.LinkType, link.Delay, task.SaveSet);
			}
		}

		#endregion

		protected override void OnBeginChanges(bool isAdded)
		{
			base.OnBeginChanges(isAdded);

			// Only a copy made from a prototype within a copy set is handled. Each parent link
			// whose parent has a TaskObject copy in the same set is replaced by a link to that
			// copy, keeping its type and delay; other links are left as they are.
			if (Prototype == null)
				return;

			var reprintSet = SaveSet as ReferenceObjectCopySet;
			if (reprintSet == null)
				return;

			foreach (var link in LinksToParentTasks.AsList.ToArray())
			{
				var linkPosition = reprintSet.GetNewObject(link.ParentTask) as TaskObject;
				if (linkPosition != null)
				{
					link.Delete();
					AddLinkToParentObject(linkPosition, link.LinkType, link.Delay);
				}
			}
		}
	}
}
