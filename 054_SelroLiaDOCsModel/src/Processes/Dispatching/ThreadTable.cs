/*
 * Tracks state per managed thread for dispatcher workers: the task each thread runs with its
 * process and procedure Guids, and tasks that thread marked for deletion. A static cache of
 * ReferencesStorage per process Guid is shared by threads of all instances. A worker calls Add
 * when it starts and Remove when it ends; Remove clears its entries and disposes cached resources
 * no other thread still holds. TaskTable uses SetCurrent and GetCurrent while capturing, releasing
 * and locking tasks. Only the marking and resource dictionaries are locked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
	internal sealed class ThreadTable
	{
		private readonly HashSet<int> _threads = new HashSet<int>();
		private readonly Dictionary<int, ServerTaskCopy> _tasks = new Dictionary<int, ServerTaskCopy>();

		/// <summary>
		/// The lock is static, so it serializes marking across all instances, even though each
		/// instance has its own marking dictionary.
		/// </summary>
		private static readonly object _lockMarkingObject = new object();
		private readonly Dictionary<int, List<ServerTask>> _markingForDelete = new Dictionary<int, List<ServerTask>>();

		/// <summary>
		/// Shared by every instance and guarded by _threadCachedResourcesSync.
		/// </summary>
		private static readonly Dictionary<Guid, ThreadCachedResource> _threadCachedResources = new Dictionary<Guid, ThreadCachedResource>();
		private static readonly object _threadCachedResourcesSync = new object();
		private readonly Dictionary<int, Guid> _executingProcesses = new Dictionary<int, Guid>();
		private readonly Dictionary<int, Guid> _executingProcedures = new Dictionary<int, Guid>();

		internal ThreadTable(WorkflowDispatcherTaskRegistrator registrator)
		{
			Registrator = registrator;
		}

		internal WorkflowDispatcherTaskRegistrator Registrator { get; }

		private HashSet<int> Threads
		{
			get
			{
				return _threads;
			}
		}

		private IDictionary<int, ServerTaskCopy> Tasks
		{
			get
			{
				return _tasks;
			}
		}

		internal TaskTable TaskTable { get; set; }

		internal void Add()
		{
			var threadId = Thread.CurrentThread.ManagedThreadId;
			_threads.Add(threadId);
		}

		internal void Remove()
		{
			var threadId = Thread.CurrentThread.ManagedThreadId;
			_threads.Remove(threadId);
			_tasks.Remove(threadId);
			_executingProcesses.Remove(threadId);
			_executingProcedures.Remove(threadId);

			DeleteCachedResources(threadId);

			GarbageCollectorRunner.Collect();
		}

		/// <summary>
		/// Replaces a disposed entry, then records the calling thread so the resource stays alive
		/// until that thread calls Remove.
		/// </summary>
		internal static ReferencesStorage GetOrAddCachedResource(ServerConnection connection, Guid processGuid)
		{
			var threadId = Thread.CurrentThread.ManagedThreadId;

			lock (_threadCachedResourcesSync)
			{
				if (!_threadCachedResources.TryGetValue(processGuid, out var cachedResource) || cachedResource.IsDisposed)
				{
					cachedResource = new ThreadCachedResource(connection);
					_threadCachedResources[processGuid] = cachedResource;
				}

				cachedResource.AddThread(threadId);
				return cachedResource.Storage;
			}
		}

		internal static ReferencesStorage GetCachedResource(Guid processGuid)
		{
			lock (_threadCachedResourcesSync)
			{
				return _threadCachedResources.TryGetValue(processGuid, out var cachedResource) && !cachedResource.IsDisposed ? cachedResource.Storage : null;
			}
		}

		/// <summary>
		/// Returns the first resource that lists the current thread; if the thread holds several,
		/// which one is returned depends on dictionary enumeration order.
		/// </summary>
		internal static ReferencesStorage GetCachedResource()
		{
			var threadId = Thread.CurrentThread.ManagedThreadId;

			lock (_threadCachedResourcesSync)
			{
				var cachedResource = _threadCachedResources.Values.FirstOrDefault(r => r.ContainsThread(threadId));
				return cachedResource == null || cachedResource.IsDisposed ? null : cachedResource.Storage;
			}
		}

		/// <summary>
		/// Under the lock, detaches resources whose last holder was this thread. They are disposed
		/// outside the lock because Dispose waits on the execution queue.
		/// </summary>
		private static void DeleteCachedResources(int threadId)
		{
			var cachedResourcesToDispose = new List<ThreadCachedResource>();
			lock (_threadCachedResourcesSync)
			{
				var processGuids = _threadCachedResources.Keys.ToArray();
				foreach (var processGuid in processGuids)
				{
					var cachedResource = _threadCachedResources[processGuid];
					if (cachedResource.ReleaseThread(threadId))
					{
						_threadCachedResources.Remove(processGuid);
						cachedResourcesToDispose.Add(cachedResource);
					}
				}
			}
			foreach (var cachedResource in cachedResourcesToDispose)
			{
				cachedResource.Dispose();
			}
		}

		internal static void DeleteForceCachedResources(ServerTaskCopy task)
		{
			var processGuid = task.Action?.Data?.ProcessGuid ?? Guid.Empty;
			if (processGuid != Guid.Empty)
				DeleteForceCachedResources(processGuid);
		}

		/// <summary>
		/// Removes and disposes the resource whatever threads still hold it.
		/// </summary>
		internal static void DeleteForceCachedResources(Guid processGuid)
		{
			ThreadCachedResource cachedResourceToDispose;
			lock (_threadCachedResourcesSync)
			{
				if (!_threadCachedResources.TryGetValue(processGuid, out cachedResourceToDispose))
				{
					return;
				}
				_threadCachedResources.Remove(processGuid);
			}
			cachedResourceToDispose.Dispose();
		}

		internal void SetCurrent(ServerTaskCopy task)
		{
			SetCurrent(Thread.CurrentThread.ManagedThreadId, task);
		}

		/// <summary>
		/// Passing null leaves the entries in place, with a null task and Guid.Empty values.
		/// </summary>
		internal void SetCurrent(int threadId, ServerTaskCopy task)
		{
			_tasks[threadId] = task;
			_executingProcesses[threadId] = task == null ? Guid.Empty : task.GetProcessGuid();
			_executingProcedures[threadId] = task == null ? Guid.Empty : task.GetProcedureGuid();
		}

		internal bool IsExecutingProcess(Guid processGuid)
		{
			return _executingProcesses.ContainsValue(processGuid);
		}

		internal bool IsExecutingProcessInAnotherThread(Guid processGuid)
		{
			// Ignores the calling thread's own entry; the default Guid always gives false.
			return processGuid != default && _executingProcesses.Any(p => p.Key != Thread.CurrentThread.ManagedThreadId && p.Value == processGuid);
		}

		internal bool IsExecutingProcedure(Guid procedureGuid)
		{
			return _executingProcedures.ContainsValue(procedureGuid);
		}

		internal ServerTaskCopy GetCurrent()
		{
			if (!_tasks.TryGetValue(Thread.CurrentThread.ManagedThreadId, out var value))
			{
				return null;
			}
			return value;
		}

		internal bool IsEmptyThreads()
		{
			return _threads.Count == 0;
		}

		internal long GetThreadCount()
		{
			return _threads.Count;
		}

		/// <summary>
		/// Takes this thread's list under the lock and removes it, then works without the lock.
		/// Null entries are dropped. A task unknown to TaskTable is registered first, each task is
		/// unregistered, and then all of them are deleted in one call.
		/// </summary>
		internal void DeleteMarkedTasks()
		{
			List<ServerTask> localMarkingTasks;
			lock (_lockMarkingObject)
			{
				var currentThreadId = Thread.CurrentThread.ManagedThreadId;
				if (_markingForDelete.TryGetValue(currentThreadId, out localMarkingTasks))
				{
					_markingForDelete.Remove(currentThreadId);
				}
			}

			if (localMarkingTasks == null)
				return;

			var deleteTasks = localMarkingTasks.Where(t => t != null).ToArray();
			foreach (var st in deleteTasks)
			{
				var task = new ServerTaskCopy(st);

				if (TaskTable.GetTask(st.Guid) == null)
				{// В кэше нет задачи. 
					Registrator.Register(new ServerTaskCopyCollection(task, DateTime.Now));
				}

				Registrator.Unregister(task); 
			}
			
			ServerTaskManager.DeleteTasks(deleteTasks);
		}

		/// <summary>
		/// Null or empty input is ignored. Tasks are appended to this thread's list, and duplicates
		/// are kept.
		/// </summary>
		internal void MarkForDelete(ICollection<ServerTask> tasks)
		{
			if (tasks.IsNullOrEmpty())
				return;

			lock (_lockMarkingObject)
			{
				var currentThreadId = Thread.CurrentThread.ManagedThreadId;
				if (!_markingForDelete.TryGetValue(currentThreadId, out var list) || list == null)
				{
					list = new List<ServerTask>();
					_markingForDelete[currentThreadId] = list;
				}

				list.AddRange(tasks);
			}
		}
		/// <summary>
		/// Discards this thread's pending deletions without deleting anything.
		/// </summary>
		internal void UnmarkForDeleteTasks()
		{
			lock (_lockMarkingObject)
			{
				_markingForDelete.Remove(Thread.CurrentThread.ManagedThreadId);
			}
		}
	}
}
