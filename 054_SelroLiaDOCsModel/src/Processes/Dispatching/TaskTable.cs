/*
 * Keeps every known task copy in a Guid-keyed table and, for enabled tasks that are not parked or
 * running, places them in the actual set, the system set when flagged, and groups keyed by process
 * Guid and active action Guid. Add, Remove and UpdateItem maintain that placement. CaptureTask
 * takes a task out while it runs on the current thread, and ReleaseTask can put it back. Capture
 * and release also move per-key counters that GetExecutingTime and CanBlockProcess read. Only
 * _tasks is guarded by a lock; the sets, groups and counters are changed without it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Model.Notification.ServerTasks;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
	internal sealed class TaskTable
	{
		/// <summary>
		/// Holds every registered copy, enabled or not, and is also the lock object for all table
		/// lookups.
		/// </summary>
		private readonly Dictionary<Guid, ServerTaskCopy> _tasks = new Dictionary<Guid, ServerTaskCopy>();

		/// <summary>
		/// Collects the Guids of tasks removed with makeDeleted; the setter ignores null, so this
		/// field is never null.
		/// </summary>
		private ConcurrentHashSet<Guid> _deletedTasks = new ConcurrentHashSet<Guid>();
		
		internal readonly ServerTaskHashSet SystemTasks;
		internal readonly ServerTaskHashSet ActualTasks;

		internal readonly ServerTaskGroups Groups = new ServerTaskGroups();

		internal readonly ServerTaskGroups ProcessTasks = new ServerTaskGroups();
		internal readonly ServerTaskGroups ActiveActionTasks = new ServerTaskGroups();

		/// <summary>
		/// Counters keyed by process Guid or active action Guid: Time sums reported seconds, Count
		/// counts releases and ExecutingCount counts captures not yet released.
		/// </summary>
		private readonly Dictionary<Guid, ExecutingDataStorage> _executingData = new Dictionary<Guid, ExecutingDataStorage>();

		private sealed class ExecutingDataStorage
		{
			public double Time
			{
				get;
				set;
			}
			public int Count
			{
				get;
				set;
			}
			public int ExecutingCount
			{
				get;
				set;
			}
		}

		internal TaskTable()
		{
			UpdateTime = DateTime.MinValue;
			SystemTasks = new ServerTaskHashSet(this);
			ActualTasks = new ServerTaskHashSet(this);
		}

		internal ConcurrentHashSet<Guid> DeletedTasks
		{
			get
			{
				return _deletedTasks;
			}
			set
			{
				if (value != null)
					{_deletedTasks = value;}
			}
		}

		internal ThreadTable Threads { get; set; }

		internal DateTime UpdateTime { get; set; }

		/// <summary>
		/// Copies state from actualTask onto existTask, using serviceData's function when given and
		/// otherwise only Enabled. If the task goes from enabled to disabled, it leaves the sets
		/// and its cache is cleared. If it is enabled and was previously disabled or missing from
		/// ActualTasks, it is placed again. IsDeleted is only ever set here, never cleared.
		/// </summary>
		internal void UpdateItem(ServerTaskCopy existTask, ServerTaskCopy actualTask, ServerTaskServiceData serviceData)
		{
			var isEnabledPrevious = existTask.ServerTask.Enabled;
			if (serviceData != null)
			{
				serviceData.UpdateTaskFunc(existTask.ServerTask, actualTask.ServerTask);
			}
			else
			{
				existTask.ServerTask.Enabled = actualTask.ServerTask.Enabled;
			}

			existTask.UpdateTime = actualTask.UpdateTime;

			if (actualTask.IsDeleted || actualTask.ServerTask.IsDeleted)
				{existTask.IsDeleted = true;}

			if (isEnabledPrevious && !existTask.ServerTask.Enabled)
			{
				RemoveTask(existTask, true);
				existTask.ClearDataCache(true);
				return;
			}

			if (existTask.ServerTask.Enabled && (!isEnabledPrevious || !ActualTasks.Contains(existTask)))
				{AddTask(existTask);}
		}

		/// <summary>
		/// Parks a registered task on the task that the current thread is running, taking it out of
		/// the sets until UnlockSequenceTasks. It returns false only when this thread runs no task.
		/// An unregistered task, or a current task no longer in the table, gives true with nothing
		/// parked.
		/// </summary>
		internal bool LockSequenceTask(ServerTask nativeTask)
		{
			ServerTaskCopy sequenceTask;
			lock (_tasks)
			{
				if (!_tasks.TryGetValue(nativeTask.Guid, out sequenceTask))
				{
					return true;
				}
			}

			var currentTask = Threads.GetCurrent();
			if (currentTask == null)
				{return false;}

			lock (_tasks)
			{
				// The lookup replaces currentTask with the table's own instance, so the parked
				// task is added to the list on that copy.
				if (!_tasks.TryGetValue(currentTask.ServerTask.Guid, out currentTask))
				{
					return true;
				}
			}

			currentTask.SequenceTasks.Add(sequenceTask);

			// keepEmptyGroupAlive is false, so a group emptied by parking is dropped along with
			// its counters.
			RemoveTask(sequenceTask, false);

			return true;
		}

		/// <summary>
		/// Same as the single-task overload: unknown tasks are skipped, and if none are known it
		/// returns true without consulting Threads.
		/// </summary>
		internal bool LockSequenceTask(ICollection<ServerTask> nativeTasks)
		{
			var sequenceTasks = new List<ServerTaskCopy>(nativeTasks.Count);
			lock (_tasks)
			{
				foreach (var t in nativeTasks)
				{
					ServerTaskCopy st;
					if (_tasks.TryGetValue(t.Guid, out st))
						{
							sequenceTasks.Add(st);
						}
				}
			}

			if (sequenceTasks.Count == 0)
				{return true;}

			var currentTask = Threads.GetCurrent();
			if (currentTask == null)
				{return false;}

			lock (_tasks)
			{
				if (!_tasks.TryGetValue(currentTask.ServerTask.Guid, out currentTask))
				{
					return true;
				}
			}

			currentTask.SequenceTasks.AddRange(sequenceTasks);

			foreach (var t in sequenceTasks)
			{
				RemoveTask(t, false);
			}
			return true;
		}

		/// <summary>
		/// Returns each parked task to the sets. Tasks no longer in the table are skipped, and
		/// SequenceTasks itself is left unchanged.
		/// </summary>
		internal void UnlockSequenceTasks(ServerTaskCopy currentTask)
		{
			foreach (var task in currentTask.SequenceTasks)
			{
				ServerTaskCopy taskDataCache;
				lock (_tasks)
				{
					if (!_tasks.TryGetValue(task.ServerTask.Guid, out taskDataCache))
					{
						continue;
					}
				}

				// A trigger waiting into the future takes the task out of _tasks instead of
				// placing it, so later lookups by its Guid return null.
				if (taskDataCache.Trigger.WaitUntil > DateTime.Now)
				{
					// У этой задачи блокировка отложена на некоторое время. 
					lock (_tasks)
					{
						_tasks.Remove(taskDataCache.ServerTask.Guid);
					}
					continue;
				}

				AddTask(taskDataCache);
			}
		}

		/// <summary>
		/// Places a task in ActualTasks, SystemTasks when flagged, and its groups; callers decide
		/// whether it should be placed.
		/// </summary>
		private void AddTask(ServerTaskCopy task)
		{
			ActualTasks.Add(task);

			if (task.IsSystem)
				{SystemTasks.Add(task);}

			AddToGroups(task);
		}

		private void RemoveTask(ServerTaskCopy task, bool keepEmptyGroupAlive = false)
		{
			ActualTasks.Remove(task);

			if (task.IsSystem)
				{SystemTasks.Remove(task);}

			RemoveFromGroup(task, keepEmptyGroupAlive);
		}

		/// <summary>
		/// Dictionary.Add throws on a Guid already present. A disabled task is registered but not
		/// placed until UpdateItem enables it.
		/// </summary>
		internal void Add(ServerTaskCopy task)
		{
			if (task == null)
				{throw new ArgumentNullException("task");}

			lock (_tasks)
			{
				_tasks.Add(task.ServerTask.Guid, task);
			}

			if (!task.ServerTask.Enabled)
				{return;}

			AddTask(task);
		}

		/// <summary>
		/// An unknown Guid is ignored. With makeDeleted the task is flagged and recorded for
		/// IsTaskDeleted.
		/// </summary>
		internal void Remove(ServerTask serverTask, bool makeDeleted = true)
		{
			if (serverTask == null)
				{throw new ArgumentNullException("serverTask");}

			ServerTaskCopy task;
			lock (_tasks)
			{
				if (!_tasks.TryGetValue(serverTask.Guid, out task))
					{return;}
			}

			RemoveImplement(serverTask.Guid, task, false, makeDeleted);
		}

		/// <summary>
		/// The task is taken out of the sets and groups and its cache is cleared before its table
		/// entry goes, so GetTask keeps finding it until the last step.
		/// </summary>
		private void RemoveImplement(Guid taskGuid, ServerTaskCopy task, bool clearCache, bool makeDeleted = true)
		{
			RemoveTask(task);

			if (makeDeleted)
			{
				task.IsDeleted = true;
				_deletedTasks.Add(taskGuid);
			}
			task.ClearDataCache(true);

			lock (_tasks)
			{
				_tasks.Remove(taskGuid);
			}
		}

		internal ServerTaskCopy GetTask(Guid taskGuid)
		{
			lock (_tasks)
			{
				return _tasks.TryGetValue(taskGuid, out var value) ? value : null;
			}
		}

		internal Guid[] GetTasks()
		{
			lock (_tasks)
			{
				return _tasks.Keys.ToArray();
			}
		}

		internal Guid[] GetTasks(IEnumerable<Guid> except)
		{
			lock (_tasks)
			{
				return _tasks.Keys.Except(except).ToArray();
			}
		}

		/// <summary>
		/// Returns (captured, task): (false, null) for an unknown task, (false, task) when it is
		/// already executing or deleted. On success the task becomes the thread's current task,
		/// leaves the sets and is flagged as executing, and its process and active action running
		/// counts rise.
		/// </summary>
		internal (bool, ServerTaskCopy) CaptureTask(ServerTask serverTask)
		{
			if (serverTask == null)
				{throw new ArgumentNullException("serverTask");}

			var task = GetTask(serverTask.Guid);
			if (task == null)
			{
				return (false, null);
			}

			if (task.IsExecuting || task.IsDeleted || task.ServerTask.IsDeleted)
			{
				return (false, task);
			}

			Threads.SetCurrent(task);
			// Empty groups are kept so their IsBlocked flag survives while the task runs and the
			// groups can be refilled on release.
			RemoveTask(task, true);
			task.IsExecuting = true;

			var processGuid = task.Action.Data.ProcessGuid;
			var activeActionGuid = WorkflowDispatcherHelper.GetActiveActionGuid(task.Action);
			SaveExecutingData(processGuid);
			SaveExecutingData(activeActionGuid);

			return (true, task);
		}

		/// <summary>
		/// Guid.Empty is ignored and returns 0. Storage is created on first use, so the first
		/// capture for a key returns 1.
		/// </summary>
		internal int SaveExecutingData(Guid dataKey)
		{
			if (dataKey == Guid.Empty)
				return 0;

			if (!_executingData.TryGetValue(dataKey, out var storage) || storage == null)
			{
				storage = new ExecutingDataStorage();
				_executingData[dataKey] = storage;
			}
			storage.ExecutingCount++;
			return storage.ExecutingCount;
		}

		/// <summary>
		/// Keys without storage are ignored, for example after RemoveExecutingData dropped them
		/// when a group emptied, so that release is not counted.
		/// </summary>
		private void UpdateExecutingData(Guid dataKey, double executingTime)
		{
			if (dataKey == Guid.Empty)
				return;

			if (!_executingData.TryGetValue(dataKey, out var storage) || storage == null)
				return;

			storage.ExecutingCount--;
			storage.Time += executingTime;
			storage.Count++;
		}

		/// <summary>
		/// The thread's current task is cleared even when the task is unknown, which then returns
		/// false. makeActual decides both re-placement and the cache-clear argument.
		/// </summary>
		internal bool ReleaseTask(ServerTask serverTask, bool makeActual, double seconds)
		{
			if (serverTask == null)
				{throw new ArgumentNullException("serverTask");}

			var task = GetTask(serverTask.Guid);
			Threads.SetCurrent(null);

			if (task == null)
				return false;

			if (makeActual)
				AddTask(task);

			task.IsExecuting = false;

			var processGuid = task.Action.Data.ProcessGuid;
			var activeActionGuid = WorkflowDispatcherHelper.GetActiveActionGuid(task.Action);
			UpdateExecutingData(processGuid, seconds);
			UpdateExecutingData(activeActionGuid, seconds);

			task.ClearDataCache(makeActual);
			return true;
		}

		internal int GetActualTasksCount()
		{
			return ActualTasks.Count;
		}

		/// <summary>
		/// The process group is created on first use and registered in ProcessTasks and Groups. An
		/// empty active action Guid gives a subgroup held only inside the process group. A
		/// non-empty one is looked up across all processes, and a new one is registered in
		/// ActiveActionTasks, Groups and this process group.
		/// </summary>
		private void AddToGroups(ServerTaskCopy task)
		{
			if (task == null)
				{throw new ArgumentNullException("task");}

			var processGuid = task.Action.Data.ProcessGuid; 
			if (!ProcessTasks.TryGet(processGuid, out var processGroup))
			{
				processGroup = new ServerTaskGroup<Guid>(processGuid);
				ProcessTasks.Add(processGroup);
				Groups.Add(processGroup);
			}
			processGroup.Tasks.Add(task);

			ServerTaskGroup<Guid> activeActionGroup;
			var activeActionGuid = WorkflowDispatcherHelper.GetActiveActionGuid(task.Action);
			if (activeActionGuid == Guid.Empty)
			{
				if (!processGroup.Groups.TryGetValue(activeActionGuid, out activeActionGroup))
				{
					activeActionGroup = new ServerTaskGroup<Guid>(activeActionGuid);
					processGroup.Groups.Add(activeActionGuid, activeActionGroup);
				}
			}
			else if (!ActiveActionTasks.TryGet(activeActionGuid, out activeActionGroup))
			{
				activeActionGroup = new ServerTaskGroup<Guid>(activeActionGuid);
				ActiveActionTasks.Add(activeActionGroup);

				processGroup.Groups.Add(activeActionGuid, activeActionGroup);

				Groups.Add(activeActionGroup);
			}
			activeActionGroup.Tasks.Add(task);
		}

		/// <summary>
		/// Undoes AddToGroups. Unless keepEmptyGroupAlive is set, an emptied group is unregistered
		/// and its counters are removed.
		/// </summary>
		private void RemoveFromGroup(ServerTaskCopy task, bool keepEmptyGroupAlive = false)
		{
			var processGuid = task.Action.Data.ProcessGuid;
			// Only a Guid.Empty process with no group returns early; other processes continue even
			// when their group is missing.
			if (processGuid == Guid.Empty && !ProcessTasks.TryGet(processGuid, out _))
			{
				return;
			}

			ProcessTasks.TryGet(processGuid, out var processGroup);
			var activeActionGuid = WorkflowDispatcherHelper.GetActiveActionGuid(task.Action);
			if (activeActionGuid != Guid.Empty && ActiveActionTasks.TryGet(activeActionGuid, out var activeActionGroup))
			{
				activeActionGroup.Tasks.Remove(task);
				if (!keepEmptyGroupAlive && activeActionGroup.Tasks.Count == 0)
				{
					ActiveActionTasks.Remove(activeActionGuid);

					Groups.Remove(activeActionGroup);
					RemoveExecutingData(activeActionGuid);

					if (processGroup != null)
						{processGroup.Groups.Remove(activeActionGuid);}
				}
			}
			else if (processGroup != null && processGroup.Groups.TryGetValue(activeActionGuid, out activeActionGroup) && activeActionGroup != null)
			{
				activeActionGroup.Tasks.Remove(task);
				if (!keepEmptyGroupAlive && activeActionGroup.Tasks.Count == 0)
					{processGroup.Groups.Remove(activeActionGuid);}
			}

			if (processGroup != null)
			{
				processGroup.Tasks.Remove(task);
				// A process group with no direct tasks stays while any subgroup remains.
				if (!keepEmptyGroupAlive && processGroup.Tasks.Count == 0 && processGroup.Groups.Count == 0)
				{
					ProcessTasks.Remove(processGuid);

					Groups.Remove(processGroup);
					RemoveExecutingData(processGuid);
				}
			}
		}

		/// <summary>
		/// Groups holds process groups and active action groups with non-empty Guids, so either
		/// kind of key works; unknown keys are ignored.
		/// </summary>
		internal void BlockTasksGroup(Guid key)
		{
			if (Groups.TryGet(key, out var group))
				{group.IsBlocked = true;}
		}

		internal void UnblockTasksGroup(Guid key)
		{
			if (Groups.TryGet(key, out var group))
				{group.IsBlocked = false;}
		}

		/// <summary>
		/// False for an empty process Guid, an unknown process or one already blocked. Otherwise it
		/// is true only when nothing is running: two captured, unreleased tasks of the process give
		/// ExecutingCount 2 and false.
		/// </summary>
		internal bool CanBlockProcess(ServerTaskCopy serverTask)
		{
			var processGuid = serverTask.Action.Data.ProcessGuid;
			if (processGuid == Guid.Empty)
				return false;

			if (!ProcessTasks.TryGet(processGuid, out var processGroup) || processGroup.IsBlocked)
				return false;

			if (!_executingData.TryGetValue(processGuid, out var storage) || storage == null)
				return true;

			return storage.ExecutingCount == 0;
		}

		/// <summary>
		/// Unknown keys give 0.
		/// </summary>
		internal double GetExecutingTime(Guid dataKey)
		{
			if (!_executingData.TryGetValue(dataKey, out var storage) || storage == null)
				return 0;

			// Average time multiplied by finished plus running runs: 3 runs totalling 6 s with 2
			// running gives 2 × 5 = 10. Count 0 gives 0, as no run has finished yet.
			if (storage.Count == 0)
				return 0;

			return (storage.Time / storage.Count) * (storage.Count + storage.ExecutingCount);
		}

		internal bool RemoveExecutingData(Guid dataKey)
		{
			return _executingData.Remove(dataKey);
		}

		/// <summary>
		/// Reads only the recorded Guids, not the copy's IsDeleted flag.
		/// </summary>
		internal bool IsTaskDeleted(ServerTask serverTask)
		{
			return _deletedTasks.Contains(serverTask.Guid);
		}

		/// <summary>
		/// After this, IsTaskDeleted returns false for the given Guids.
		/// </summary>
		internal void OnTasksWereDeleted(Guid[] guidCollection)
		{
			_deletedTasks.Remove(guidCollection);
		}

		internal ServerTaskCopy[] GetTasksWithCache()
		{
			lock (_tasks)
				return _tasks.Select(t => t.Value).Where(t => t.Action.Data.IsDataCached()).ToArray();
		}

		/// <summary>
		/// Candidates are gathered under the lock and saved after it is released, so Save calls
		/// never hold _tasks. Deleted tasks and tasks whose Id is not 0 are skipped.
		/// </summary>
		internal void SaveAsyncTasks()
		{
			var saveTasks = new List<ServerTask>();
			lock (_tasks)
			{
				foreach (var t in _tasks.Values)
				{
					if (!t.IsDeleted && !t.ServerTask.IsDeleted && t.ServerTask.Id == 0)
					{
						saveTasks.Add(t.ServerTask);
					}
				}
			}

			if (saveTasks.Count == 0)
				return;

			foreach (var st in saveTasks)
			{
				st.Save();
			}
		}
	}
}
