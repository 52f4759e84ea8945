/*
 * Propagates a date change on one project element through task dependencies. The element and the
 * tasks it reaches are wrapped in a DependencyTree, so new dates build up in wrappers and are only
 * written back by SaveChanges. The recursive ComplyDependencies checks a task for collisions,
 * moves unfixed children by the task's last shift, resizes parents to cover their children, and
 * clamps linked masters and slaves into each dependency's delay interval. It then recurses into
 * every task it changed. The public entry point uses _process to block reentry and
 * _notModifiedElement to protect the source element, and resets both in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.ProjectManagement.Collisions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Settings.Person;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.Undo;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public class ComplyService
	{
		/// <summary>
		/// Raised with a progress message for each task processed, and passed to
		/// DependencyTree.SaveChanges as its message callback.
		/// </summary>
		public event EventHandler<SelroLia.DOCs.Model.References.ProcessEventArgs> OnProcess;
		/// <summary>
		/// Raised once per successful public run, after saving, with the source element followed by
		/// the tree's modified elements.
		/// </summary>
		public event ComplyDependencyEventHandler OnComplyDependency;

		/// <summary>
		/// Set for the whole public run, so a call made while a run is in progress (for example
		/// from a handler reacting to saved changes) returns at once.
		/// </summary>
		private bool _process;
		/// <summary>
		/// Guid of the element the run started from; AllowModifyElement refuses to change it, so
		/// propagation never overrides the user's own edit.
		/// </summary>
		private Guid _notModifiedElement;
		private readonly ProjectManager _owner;
		private readonly SelroLia.DOCs.Model.ProjectManagement.DependenciesCollection _dependencies;

		internal ComplyService(ProjectManager owner, SelroLia.DOCs.Model.ProjectManagement.DependenciesCollection dependencies)
		{
			_owner = owner;
			_dependencies = dependencies;
		}

		#region Проверка коллизий
		/// <summary>
		/// Runs the same recursion as a real run but never calls SaveChanges, so the wrapper dates
		/// it computes are dropped. It returns the collisions of each task whose check found a
		/// critical one, or an empty list if none did.
		/// </summary>
		internal List<Collision> GetComplianceCollisions(ProjectElement element)
		{
			var collisions = new List<Collision>();

			var dependencyTree = new DependencyTree(_owner.GetProjectElement);
			var sourceTaskWrapper = GetSourceTaskWrapper(element, dependencyTree);

			ComplyDependencies(sourceTaskWrapper, dependencyTree, new HashSet<Guid>(), new HashSet<Guid>(), collisions);

			return collisions;
		}

		/// <summary>
		/// Checks every dependency in which the task is master or slave, with alreadyChecked shared
		/// across the recursion. A dependency is checked at most once per run, and an entry is
		/// added only after its check actually runs.
		/// </summary>
		internal IEnumerable<Collision> CheckDependencies(ITask task, DependencyTree dependencyTree, HashSet<Guid> alreadyChecked)
		{
			var collisions = new List<Collision>();

			foreach (IDependency dependency in
				_dependencies.Where(
					task.Guid,
					task.Guid,
					SelroLia.DOCs.Model.ProjectManagement.DependenciesCollection.MasterAndSlaveTaskOperator.Or))
			{
				if (!alreadyChecked.Contains(dependency.Id))
				{
					bool isMaster = task.Guid == dependency.MasterTask;
					// Resolves the other end of the dependency; when a tree is given, the wrapper
					// is used so dates already changed in this run are checked rather than stored
					// ones.
					var dependedElement = _owner.GetProjectElement(isMaster ? dependency.SlaveTask : dependency.MasterTask);
					var wrapper = dependencyTree != null ? (ITask)dependencyTree.CreateWrapper(dependedElement) : dependedElement;
					var masterTask = isMaster ? task : wrapper;
					var slaveTask = isMaster ? wrapper : task;

					// A delayed dependency is checked only when the other end exists and the
					// master's work-time manager is not empty; otherwise it stays unmarked and may
					// be checked on a later visit.
					if (!dependency.UseDelay || wrapper == null || !masterTask.WorkTimeManager.IsEmpty)
					{
						_owner.CollisionService.CheckDependency(dependency, masterTask, slaveTask, collisions);
						alreadyChecked.Add(dependency.Id);
					}
				}
			}

			return collisions;
		}
		#endregion

		#region Обработка зависимостей

		public void ComplyDependencies(ProjectElement element)
		{
			// A reentrant call, a null element or owner-level PreventChanges makes the whole call
			// a no-op, with no events raised.
			if (_process || element == null || _owner.PreventChanges)
			{
				return;
			}

			UndoManager undoManager = element.Reference.UndoManager;

			// No propagation while the undo manager is saving, so the dates it writes are not
			// adjusted again.
			if (undoManager != null && undoManager.Saving)
			{
				return;
			}

			try
			{
				_process = true;

				var dependencyTree = new DependencyTree(_owner.GetProjectElement);
				var sourceTaskWrapper = GetSourceTaskWrapper(element, dependencyTree);

				// Must be set before the recursion, because every AllowModifyElement check in it
				// compares against this Guid.
				_notModifiedElement = sourceTaskWrapper.Guid;
				ComplyDependencies(sourceTaskWrapper, dependencyTree, new HashSet<Guid>(), new HashSet<Guid>());
				// All wrapper changes are committed in one step only after the whole recursion has
				// finished.
				dependencyTree.SaveChanges(RaiseOnProcess);

				// The source element is always listed first, even when no other element changed.
				var modifiedElements = new List<ProjectElement>() { element };
				modifiedElements.AddRange(dependencyTree.GetModifiedElements());

				RaiseOnComplyDependency(modifiedElements.ToArray());
			}
			finally
			{
				_notModifiedElement = Guid.Empty;
				_process = false;
			}
		}


		/// <summary>
		/// Step order matters. A critical collision stops the task before any change. The task also
		/// stops without changes when it lacks parameter access, or when it is a start-fixed
		/// control point with a date offset. Children are handled before the parent is resized, and
		/// links are handled last. Parents are recursed before the linked tasks. Without the early
		/// return on collisions, a conflicting schedule would be pushed further along the chain.
		/// </summary>
		private void ComplyDependencies(TaskWrapper task, DependencyTree dependencyTree,
			HashSet<Guid> alreadyCheckedDependency, HashSet<Guid> processedTasks, List<Collision> collisions = null)
		{
			RaiseOnProcess(string.Format(Resources.ProjectManagement.Texts.ProcessingElementDependencies, task.Task.Name));

			var taskCollision = CheckDependencies(task, dependencyTree, alreadyCheckedDependency);

			// Collisions are collected only here, and only when at least one is critical; the
			// whole batch for this task is added, including non-critical ones.
			if (taskCollision.Any(collision => collision.IsCritical))
			{
				if (collisions != null)
				{
					collisions.AddRange(taskCollision);
				}

				return;
			}

			if (!CheckAccess(task, ProjectAccesses.Parameters))
			{
				return;
			}

			ControlPointReferenceObject controlPoint = task.Task as ControlPointReferenceObject;

			if (controlPoint != null &&
				controlPoint.OffsetType.Value == (int)ControlPointReferenceObject.OffsetTypeEnum.Date &&
				controlPoint.StartFixed)
			{
				return;
			}

			var modifiedTasks = new List<TaskWrapper>();

			// Control-point children are moved from the parent's current dates before the ordinary
			// children are shifted by LastShift; ComplyChildrenDependencies skips control points,
			// so the two steps never move the same child.
			ComplyControlPointChildrenDependencies(task, dependencyTree, modifiedTasks);
			ComplyChildrenDependencies(task, task.LastShift, dependencyTree, modifiedTasks);
			AdjustCompositeWork(task, dependencyTree);

			var parentTasks = new List<TaskWrapper>();
			// The task's original dates are its dates before this change; the parent step uses
			// them to decide whether the parent may shrink.
			ComplyParentToChildDependencies(task, task.OriginalStartDate, task.OriginalEndDate, dependencyTree, parentTasks);

			// Просматриваем зависимости, в которых текущая задача является ведущей
			foreach (IDependency dependency in _dependencies.Where(
				task.Guid,
				null,
				SelroLia.DOCs.Model.ProjectManagement.DependenciesCollection.MasterAndSlaveTaskOperator.Or,
				x => x.IsLink(),
				x => x.UseDelay,
				false))
			{
				// A slave already in processedTasks is not adjusted again, which stops two linked
				// tasks from pushing each other forever.
				var slaveTask = dependencyTree.CreateWrapper(dependency.SlaveTask);

				if (slaveTask != null &&
					!processedTasks.Contains(slaveTask.Guid) &&
					CheckAccess(slaveTask, ProjectAccesses.Parameters) &&
					ComplySlaveDependency(dependency, task, slaveTask))
				{
					// A task can be reached through several dependencies but is recursed into only
					// once from this call.
					if (!modifiedTasks.Contains(slaveTask))
					{
						modifiedTasks.Add(slaveTask);
					}
				}
			}

			// Просматриваем зависимости, в которых текущая задача является ведомой
			foreach (IDependency dependency in _dependencies.Where(
				null,
				task.Guid,
				SelroLia.DOCs.Model.ProjectManagement.DependenciesCollection.MasterAndSlaveTaskOperator.Or,
				x => x.IsLink(),
				x => x.UseDelay,
				false))
			{
				var masterTask = dependencyTree.CreateWrapper(dependency.MasterTask);

				if (masterTask != null &&
					!processedTasks.Contains(masterTask.Guid) &&
					CheckAccess(masterTask, ProjectAccesses.Parameters) &&
					ComplyParentDependency(dependency, masterTask, task))
				{
					if (!modifiedTasks.Contains(masterTask))
					{
						modifiedTasks.Add(masterTask);
					}
				}
			}

			// Marked only after both link loops, so tasks recursed into later will not move this
			// task back through a link.
			processedTasks.Add(task.Guid);

			// ComplyParentToChildDependencies adds the immediate parent first and then each
			// ancestor, so reversing the list processes the outermost ancestor first.
			parentTasks.Reverse();

			foreach (TaskWrapper parentTask in parentTasks)
			{
				ComplyDependencies(parentTask, dependencyTree, alreadyCheckedDependency, processedTasks, collisions);
			}

			foreach (TaskWrapper masterTask in modifiedTasks)
			{
				ComplyDependencies(masterTask, dependencyTree, alreadyCheckedDependency, processedTasks, collisions);
			}
		}

		// Корректировка трудоемкости составной задачи
		private void AdjustCompositeWork(TaskWrapper parentTask, DependencyTree dependencyTree)
		{
			// Runs only when the project calculates time from resources and the task is not the
			// source element. The dates start from the parent's own, so this can only widen the
			// parent. Example: parent 5th–10th with children 3rd–6th and 8th–12th gives 3rd–12th.
			if (!parentTask.Project.CalcTimeByResources || !AllowModifyElement(parentTask))
			{
				return;
			}

			DateTime startDate = parentTask.StartDate;
			DateTime endDate = parentTask.EndDate;

			foreach (IDependency dependency in _dependencies.Where(parentTask.Guid, null, DependencyType.ParentToChild))
			{
				var childTask = dependencyTree.CreateWrapper(dependency.SlaveTask);

				if (childTask.StartDate < startDate)
				{
					startDate = childTask.StartDate;
				}

				if (childTask.EndDate > endDate)
				{
					endDate = childTask.EndDate;
				}
			}

			// Fixed ends are left unchanged even when a child lies outside them.
			if (!parentTask.StartFixed)
			{
				parentTask.StartDate = startDate;
			}

			if (!parentTask.EndFixed)
			{
				parentTask.EndDate = endDate;
			}
		}

		// Корректировка параметров ведомой задачи
		private bool ComplySlaveDependency(IDependency dependency, TaskWrapper masterTask, TaskWrapper slaveTask)
		{
			// Returns false without touching the slave if it is the source element, is
			// start-fixed, or is end-fixed or a control point without a date offset.
			if (!AllowMoveDependencyElement(slaveTask))
			{
				return false;
			}

			DateTime startDate = slaveTask.StartDate;

			bool isModified;

			// The dependency type picks which master date drives which slave date. For example,
			// FinishToStart clamps the slave's start into the interval derived from the master's
			// end. ParentToChild and Synchronization never move the slave here.
			switch (dependency.Type)
			{
				case DependencyType.FinishToStart:
					isModified = ComplyTaskDate(masterTask.EndDate, dependency, slaveTask, true);
					break;
				case DependencyType.FinishToFinish:
					isModified = ComplyTaskDate(masterTask.EndDate, dependency, slaveTask, false);
					break;
				case DependencyType.StartToStart:
					isModified = ComplyTaskDate(masterTask.StartDate, dependency, slaveTask, true);
					break;
				case DependencyType.StartToFinish:
					isModified = ComplyTaskDate(masterTask.StartDate, dependency, slaveTask, false);
					break;
				case DependencyType.ParentToChild:
					isModified = false;
					break;
				case DependencyType.Synchronization:
					isModified = false;
					break;
				default:
					throw (new InvalidOperationException("Unsupported dependency type"));
			}

			// Если у одной из задач зависимости был указан фиксированный интервал задержки, нужно найти сдвиг
			// относительно одной из дат и распространить на следующие зависимости
			if (isModified && startDate != slaveTask.StartDate)
			{
				// Stores the work-time distance the slave's start moved, using the slave's own
				// calendar; when the slave is later processed, ComplyChildrenDependencies moves
				// its children by the same amount. Example: start moved Monday to Wednesday gives
				// a two-working-day shift.
				slaveTask.LastShift =
					WorkTimeCalculator.CalculateDuration(
						startDate,
						slaveTask.StartDate,
						slaveTask.Project?.PlanInDays ?? false,
						planStepUnit: slaveTask.Project?.PlanStepUnit,
						timeManager: slaveTask.WorkTimeManager);
			}

			return isModified;
		}

		private void SetTaskDate(bool setTaskStart, TaskWrapper task, DateTime date)
		{
			if (setTaskStart)
			{
				task.SetStartAt(date);
			}
			else
			{
				task.SetEndAt(date);
			}
		}

		// reverseShift - меняет местами минимальный и максимальный интервалы задержки при вычислении дат
		private (DateTime minDate, DateTime maxDate) GetDependencyDates(bool reverseShift, IDependency dependency, DateTime sourceDate)
		{
			// Forward mode takes the minimum from ShiftDate(source, false) and the maximum from
			// ShiftDate(source, true). Reverse mode swaps those flags and passes true as the third
			// argument, for deriving a master date from a slave date.
			DateTime minDate;
			DateTime maxDate;

			if (reverseShift)
			{
				minDate = dependency.ShiftDate(sourceDate, true, true);
				maxDate = dependency.ShiftDate(sourceDate, false, true);
			}
			else
			{
				minDate = dependency.ShiftDate(sourceDate, false);
				maxDate = dependency.ShiftDate(sourceDate, true);
			}

			return (minDate, maxDate);
		}

		// Сдвигает минимальную или максимальную дату задачи, если расчитанная по зависимости
		// дата выходит за указанный интервал
		private bool ComplyTaskDate(DateTime sourceDate, IDependency dependency, TaskWrapper task,
			bool setTaskStart, bool reverseShift = false)
		{
			(DateTime minDate, DateTime maxDate) = GetDependencyDates(reverseShift, dependency, sourceDate);

			// Clamps the chosen task date into [minDate, maxDate] and reports whether it moved.
			// Example: bounds 5th–7th with a start on the 3rd sets the start to the 5th and
			// returns true; a start on the 6th stays and returns false.
			DateTime date = setTaskStart ? task.StartDate : task.EndDate;

			if (date < minDate)
			{
				SetTaskDate(setTaskStart, task, minDate);

				return true;
			}

			if (date > maxDate)
			{
				SetTaskDate(setTaskStart, task, maxDate);

				return true;
			}

			return false;
		}

		// Корректировка параметров ведущей задачи
		private bool ComplyParentDependency(IDependency dependency, TaskWrapper masterTask, TaskWrapper slaveTask)
		{
			// Mirror of ComplySlaveDependency: the master is moved to fit the slave, with
			// reverseShift so the interval is computed backwards from the slave's date.
			if (!AllowMoveDependencyElement(masterTask))
			{
				return false;
			}

			DateTime startDate = masterTask.StartDate;

			bool isModified;

			switch (dependency.Type)
			{
				// FinishToStart and FinishToFinish adjust the master's end, while StartToStart and
				// StartToFinish adjust its start, each from the matching slave date.
				case DependencyType.FinishToStart:
					isModified = ComplyTaskDate(slaveTask.StartDate, dependency, masterTask, false, true);
					break;
				case DependencyType.FinishToFinish:
					isModified = ComplyTaskDate(slaveTask.EndDate, dependency, masterTask, false, true);
					break;
				case DependencyType.StartToStart:
					isModified = ComplyTaskDate(slaveTask.StartDate, dependency, masterTask, true, true);
					break;
				case DependencyType.StartToFinish:
					isModified = ComplyTaskDate(slaveTask.EndDate, dependency, masterTask, true, true);
					break;
				case DependencyType.ParentToChild:
					isModified = false;
					break;
				case DependencyType.Synchronization:
					isModified = false;
					break;
				default:
					throw (new InvalidOperationException("Unsupported dependency type"));
			}

			// Если у одной из задач зависимости был указан фиксированный интервал задержки, нужно найти сдвиг
			// относительно одной из дат и распространить на следующие зависимости
			if (isModified && startDate != masterTask.StartDate)
			{
				// Same shift bookkeeping as for a slave, so the moved master later drags its own
				// unfixed children along.
				masterTask.LastShift =
					WorkTimeCalculator.CalculateDuration(
						startDate,
						masterTask.StartDate,
						masterTask.Project?.PlanInDays ?? false,
						planStepUnit: masterTask.Project?.PlanStepUnit,
						timeManager: masterTask.WorkTimeManager);
			}

			return isModified;
		}

		// Обработка ведомых элементов в зависимости от контрольной точки, пересчет
		// их дат и добавление их в коллекцию измененных элементов
		private void ComplyControlPointChildrenDependencies(
			TaskWrapper parentTask,
			DependencyTree dependencyTree,
			List<TaskWrapper> modified)
		{
			// Only direct children that are not start-fixed and are control points without a date
			// offset are recalculated. Both their start and end are set to one point computed from
			// the parent's current dates. Each such child is added to the modified list without a
			// duplicate check.
			foreach (var dependency in _dependencies.Where(parentTask.Guid, null, DependencyType.ParentToChild))
			{
				var childTask = dependencyTree.CreateWrapper(dependency.SlaveTask);

				if (!childTask.StartFixed)
				{
					var controlPoint = childTask.Task as ControlPointReferenceObject;

					// Если ведомая задача является контрольной точкой с типом, задаваемым пользователем,
					// дата родительской задачи не распространяется
					if (controlPoint != null && controlPoint.OffsetType.Value != (int)ControlPointReferenceObject.OffsetTypeEnum.Date)
					{
						childTask.StartDate = childTask.EndDate = controlPoint.CalcTimeFromParent(
							parentTask.StartDate,
							parentTask.EndDate);

						modified.Add(childTask);
					}
				}
			}
		}

		// Обработка ведомых элементов, связанных иерархической зависимостью, пересчет
		// их дат и добавление их в коллекцию измененных элементов
		private void ComplyChildrenDependencies(
			TaskWrapper parentTask,
			WorkTimeCalculator.DurationValue shift,
			DependencyTree dependencyTree,
			List<TaskWrapper> modified)
		{
			// A zero shift means the task's start has not moved since its last propagation, so its
			// children are left alone.
			if (shift.Days == 0 && shift.TimeSpan == TimeSpan.Zero)
			{
				return;
			}

			// Reset before the children are shifted, so when this task is reached again later in
			// the run its children are not moved a second time.
			parentTask.LastShift = new WorkTimeCalculator.DurationValue() { Days = 0, TimeSpan = TimeSpan.Zero };

			foreach (var dependency in _dependencies.Where(parentTask.Guid, null, DependencyType.ParentToChild))
			{
				var childTask = dependencyTree.CreateWrapper(dependency.SlaveTask);

				if (!childTask.StartFixed && !(childTask.Task is ControlPointReferenceObject))
				{
					// The child's start is moved by the same work-time shift, measured on the
					// child's own calendar, so working-day gaps are kept rather than calendar
					// days.
					var start = WorkTimeCalculator.CalculateStartDate(childTask.StartDate, shift, childTask);

					// Меняем даты только у задачи с указанной датой начала
					childTask.SetStartAt(start);
					modified.Add(childTask);

					// Смотрим зависимости у дочерней задачи.
					ComplyChildrenDependencies(childTask, shift, dependencyTree, modified);
				}
			}
		}

		// Обработка ведущих элементов, связанных иерархической зависимостью, пересчет
		// их дат и добавление их в коллекцию измененных элементов
		private void ComplyParentToChildDependencies(
			TaskWrapper childTask, DateTime originalStartDate, DateTime originalEndDate,
			DependencyTree dependencyTree, List<TaskWrapper> modified)
		{
			// A task should have a single ParentToChild master; if more than one is found, the
			// dependencies are repaired and queried again before the first is used.
			var dependencies = _dependencies.Where(
				null, childTask.Guid,
				DependencyType.ParentToChild);

			if (dependencies.Count() > 1)
			{
				_owner.DependencyService.RepairDependencies(new ProjectElement[] { childTask.Task }, false);

				dependencies = _dependencies.Where(
					null, childTask.Guid,
					DependencyType.ParentToChild);
			}

			var dependency = dependencies.FirstOrDefault();

			// No parent means the top of the hierarchy has been reached, ending the upward
			// recursion.
			if (dependency == null)
			{
				return;
			}

			var masterTask = dependencyTree.CreateWrapper(dependency.MasterTask);

			// The parent's dates before adjustment become the baseline for the grandparent's
			// shrink check in the recursive call below.
			DateTime startDate = masterTask.StartDate;
			DateTime endDate = masterTask.EndDate;

			if (ComplyParentToChildDependency(masterTask, childTask, originalStartDate, originalEndDate, dependencyTree))
			{
				// Records the adjusted dates as the parent's originals, which the call near the
				// top of ComplyDependencies reads when this parent is reprocessed from the parent
				// list.
				masterTask.OriginalStartDate = masterTask.StartDate;
				masterTask.OriginalEndDate = masterTask.EndDate;

				if (!modified.Contains(masterTask))
				{
					modified.Add(masterTask);
				}

				ComplyParentToChildDependencies(masterTask, startDate, endDate, dependencyTree, modified);
			}
		}

		// Корректировка параметров ведущей задачи иерархической зависимости
		// если параметры ведомой и ведущей задачи должны совпасть, то добавляет текущие задачи в измененные
		private bool ComplyParentToChildDependency(
			TaskWrapper parentTask, TaskWrapper childTask, DateTime originalStartDate, DateTime originalEndDate, DependencyTree dependencyTree)
		{
			// A parent that is the source element, or lacks parameter access, is left unchanged.
			// Control-point children never resize their parent.
			if (!AllowModifyElement(parentTask) ||
				!CheckAccess(parentTask, ProjectAccesses.Parameters) ||
				(childTask.Task.Class.IsControlPoint))
			{
				return false;
			}

			bool isModified = false;

			if (!parentTask.StartFixed)
			{
				// Growing is unconditional. A child starting on the 3rd pulls a parent starting on
				// the 5th back to the 3rd.
				if (parentTask.StartDate > childTask.StartDate)
				{
					parentTask.StartDate = childTask.StartDate;
					isModified = true;
				}
				else if (parentTask.StartDate < childTask.StartDate && parentTask.StartDate == originalStartDate)
				{
					var newStartDate = _dependencies.Where(parentTask.Guid, null, DependencyType.ParentToChild)
						.Select(d => dependencyTree.CreateWrapper(d.SlaveTask))
						.SkipNulls()
						.Where(x => !x.Task.Class.IsControlPoint)
						.MinOrDefault(tw => tw.StartDate, parentTask.StartDate);

					if (newStartDate != parentTask.StartDate)
					{
						isModified = true;
						parentTask.StartDate = newStartDate;
					}
				}
			}

			if (!parentTask.EndFixed)
			{
				if (parentTask.EndDate < childTask.EndDate)
				{
					parentTask.EndDate = childTask.EndDate;
					isModified = true;
				}
				else if (parentTask.EndDate > childTask.EndDate && parentTask.EndDate == originalEndDate)
				{
					// Same rule for the end: the latest end among non-control-point children,
					// defaulting to the parent's current end.
					var newEndDate = _dependencies.Where(parentTask.Guid, null, DependencyType.ParentToChild)
						.Select(d => dependencyTree.CreateWrapper(d.SlaveTask))
						.SkipNulls()
						.Where(x => !x.Task.Class.IsControlPoint)
						.MaxOrDefault(tw => tw.EndDate, parentTask.EndDate);

					if (newEndDate != parentTask.EndDate)
					{
						isModified = true;
						parentTask.EndDate = newEndDate;
					}
				}
			}

			return isModified;
		}

		// Может ли быть изменен данный элемент (по причине перемещения или изменения параметров, связанного
		// элемента, который изменяется в рамках интерфейса)
		private bool AllowModifyElement(TaskWrapper taskWrapper)
		{
			return taskWrapper.Guid != _notModifiedElement;
		}

		private bool AllowMoveDependencyElement(TaskWrapper taskWrapper)
		{
			// A task can be moved by a link only when it is not the source and not start-fixed. An
			// end-fixed task or a control point qualifies only if it is a control point with a
			// date offset.
			if (AllowModifyElement(taskWrapper) && !taskWrapper.StartFixed)
			{
				if (taskWrapper.Task.Class.IsControlPoint || taskWrapper.EndFixed)
				{
					var controlPoint = taskWrapper.Task as ControlPointReferenceObject;
					return controlPoint != null && controlPoint.OffsetType.Value == (int)ControlPointReferenceObject.OffsetTypeEnum.Date;
				}

				return true;
			}

			return false;
		}


		private TaskWrapper GetSourceTaskWrapper(ProjectElement element, DependencyTree dependencyTree)
		{
			// LastOriginalStartDate and LastOriginalEndDate equal to DateTime.MinValue mean no
			// earlier dates are recorded; the wrapper then keeps its own originals and shift.
			var wrapper = dependencyTree.CreateWrapper(element);

			if (element.LastOriginalStartDate != DateTime.MinValue && element.LastOriginalEndDate != DateTime.MinValue)
			{
				wrapper.OriginalStartDate = element.LastOriginalStartDate;
				wrapper.OriginalEndDate = element.LastOriginalEndDate;
				// The shift from the recorded original start to the current start seeds
				// propagation to children; for example, moving from Monday to Wednesday on a
				// five-day week moves unfixed children two working days.
				wrapper.LastShift = WorkTimeCalculator.CalculateDuration(element.LastOriginalStartDate, wrapper.StartDate,
					wrapper.Project?.PlanInDays ?? false, planStepUnit: wrapper.Project?.PlanStepUnit, timeManager: wrapper.WorkTimeManager);
			}

			return wrapper;
		}
		#endregion

		#region Проверка доступа
		private bool CheckAccess(ITask task, ProjectAccesses accessLevel)
		{
			ProjectAccesses access = _owner.GetAccess(task.Guid);
			// Unlimited access passes every check; otherwise the specific access flag must be set
			// for the task's Guid.
			return access.IsSet(ProjectAccesses.Unlimited) || access.IsSet(accessLevel);
		}
		#endregion

		#region Вспомогательные функции
		private void RaiseOnProcess(string message)
		{
			OnProcess?.Invoke(this, new SelroLia.DOCs.Model.References.ProcessEventArgs(message));
		}

		internal void RaiseOnComplyDependency(ProjectElement[] modifiedElements)
		{
			// Null entries are removed before the event is raised, since the tree's list is passed
			// on as it is.
			OnComplyDependency?.Invoke(this, new ComplyDependencyEventArgs(modifiedElements.SkipNulls().ToArray()));
		}
		#endregion
	}
}
