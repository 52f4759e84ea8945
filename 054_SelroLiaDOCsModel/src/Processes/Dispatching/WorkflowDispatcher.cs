using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Logging;
using SelroLia.DOCs.Model.Processes.Notification;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
	/// <summary>
	/// Turns the process steps (<see cref="ProcessesTaskAction"/>) into server tasks and runs them
	/// when the event service executes such a task. Steps registered as a sequence while a step
	/// runs in this thread wait behind it and run in the same thread after it.
	/// </summary>
	public static class WorkflowDispatcher
	{
		private static readonly object _sync = new object();
		private static readonly WorkflowTaskLoader _loader = new WorkflowTaskLoader();
		private static readonly TaskTable _taskTable;
		private static readonly ThreadTable _threads;
		private static ServerTaskServiceData _serviceData;

		static WorkflowDispatcher()
		{
			_taskTable = new TaskTable();
			_threads = new ThreadTable(new TaskRegistrator(_taskTable));
			_threads.TaskTable = _taskTable;
			_taskTable.Threads = _threads;
		}

		#region Registration

		public static bool Register(ServerConnection connection, ProcessesTaskAction action, DateTime? startTime = null)
		{
			return RegisterCore(connection, new[] { action }, startTime, false);
		}

		public static bool RegisterSequence(ServerConnection connection, ProcessesTaskAction action, DateTime? startTime = null)
		{
			return RegisterCore(connection, new[] { action }, startTime, true);
		}

		public static bool RegisterSequence(ServerConnection connection, ICollection<ProcessesTaskAction> actions, DateTime? startTime = null)
		{
			return RegisterCore(connection, actions, startTime, true);
		}

		public static Task<bool> RegisterAsync(ServerConnection connection, ProcessesTaskAction action, DateTime? startTime = null, CancellationToken token = default)
		{
			return RegisterCoreAsync(connection, new[] { action }, startTime, false, token);
		}

		public static Task<bool> RegisterSequenceAsync(ServerConnection connection, ProcessesTaskAction action, DateTime? startTime = null, CancellationToken token = default)
		{
			return RegisterCoreAsync(connection, new[] { action }, startTime, true, token);
		}

		private static bool RegisterCore(ServerConnection connection, ICollection<ProcessesTaskAction> actions, DateTime? startTime, bool sequence)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			if (actions == null)
				throw new ArgumentNullException(nameof(actions));

			var tasks = actions.Select(a => CreateTask(connection, a, startTime)).ToArray();

			// Every task is saved; the first refused save fails the registration.
			foreach (var task in tasks)
			{
				if (!task.Save())
					return false;
			}

			OnRegistered(tasks, sequence);
			return true;
		}

		private static async Task<bool> RegisterCoreAsync(ServerConnection connection, ICollection<ProcessesTaskAction> actions, DateTime? startTime, bool sequence, CancellationToken token)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			var tasks = actions.Select(a => CreateTask(connection, a, startTime)).ToArray();

			foreach (var task in tasks)
			{
				if (!await task.SaveAsync(token).ConfigureAwait(false))
					return false;
			}

			OnRegistered(tasks, sequence);
			return true;
		}

		private static ServerTask CreateTask(ServerConnection connection, ProcessesTaskAction action, DateTime? startTime)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			var task = new ProcessServerTaskManager(connection).CreateTask();
			task.Name = action.Name;
			task.Action = action;
			task.Trigger = new ProcessesTaskTrigger(startTime ?? DateTime.Now);
			task.Enabled = true;
			return task;
		}

		/// <summary>
		/// Tasks registered while a step runs in this thread go into the table at once, to be run
		/// by this thread; a sequence waits behind the running step.
		/// </summary>
		private static void OnRegistered(ServerTask[] tasks, bool sequence)
		{
			var current = _threads.GetCurrent();
			if (current == null)
				return;

			var now = DateTime.Now;
			_threads.Registrator.Register(new ServerTaskCopyCollection(tasks.Select(t => new ServerTaskCopy(t) { UpdateTime = now, IsAsync = true }).ToArray(), now));

			if (sequence)
				_taskTable.LockSequenceTask(tasks);
		}

		#endregion

		#region Deleting and queries

		/// <summary>
		/// Deletes the tasks once the step running in this thread has finished; outside a running
		/// step they are deleted at once.
		/// </summary>
		public static void DeleteSequenceTasks(ICollection<ServerTask> tasks)
		{
			if (tasks == null || tasks.Count == 0)
				return;

			if (_threads.GetCurrent() != null)
			{
				_threads.MarkForDelete(tasks);
				return;
			}

			foreach (var task in tasks)
				_taskTable.Remove(task);

			ServerTaskManager.DeleteTasks(tasks);
		}

		/// <summary>
		/// Drops the references cached for a finished or vanished process.
		/// </summary>
		public static void DeleteProcessCache(Guid processGuid)
		{
			ThreadTable.DeleteForceCachedResources(processGuid);
		}

		public static long GetThreadCount()
		{
			return _threads.GetThreadCount();
		}

		public static int GetActualTasksCount()
		{
			return _taskTable.GetActualTasksCount();
		}

		/// <summary>
		/// The process's tasks known to this dispatcher.
		/// </summary>
		public static ServerTask[] GetProcessTasks(Guid processGuid)
		{
			return _taskTable.GetTasks()
				.Select(_taskTable.GetTask)
				.Where(t => t != null && !t.IsDeleted && t.GetProcessGuid() == processGuid)
				.Select(t => t.ServerTask)
				.ToArray();
		}

		#endregion

		#region Dispatching

		/// <summary>
		/// Runs the server task of the context (the event service's execution of a process task),
		/// then the steps that became due behind it in this thread.
		/// </summary>
		public static (bool success, string errorText) Dispatch(TaskActionContext context)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			var serviceData = context["ServiceData"] as ServerTaskServiceData;
			if (serviceData != null)
			{
				lock (_sync)
				{
					if (_serviceData != serviceData)
					{
						if (_serviceData != null)
							_serviceData.TaskDeleted -= OnTaskDeleted;

						_serviceData = serviceData;
						serviceData.TaskDeleted += OnTaskDeleted;
					}

					LoadTasks(serviceData, false);
				}
			}

			var serverTask = context.Task;
			lock (_sync)
			{
				if (_taskTable.GetTask(serverTask.Guid) == null)
					_threads.Registrator.Register(new ServerTaskCopyCollection(new ServerTaskCopy(serverTask) { UpdateTime = DateTime.Now }, DateTime.Now));
			}

			_threads.Add();
			try
			{
				var (captured, copy) = Capture(serverTask);
				if (!captured)
				{
					// Another thread runs it, it waits behind a running step, or it was deleted
					// meanwhile: nothing to do here.
					return (true, null);
				}

				var result = Execute(context.Connection, copy, serviceData);

				// The steps that became due behind it (its sequence) run in this thread.
				while (serviceData?.GetIsSoppedFunc() != true)
				{
					ServerTaskCopy next;
					lock (_sync)
					{
						next = _taskTable.ActualTasks.GetAvailableAsyncTask(DateTime.Now, copy.GetProcessGuid());
						if (next == null || !_taskTable.CaptureTask(next.ServerTask).Item1)
							break;
					}

					Execute(context.Connection, next, serviceData);
				}

				return result;
			}
			finally
			{
				_threads.Remove();
			}
		}

		private static (bool, ServerTaskCopy) Capture(ServerTask serverTask)
		{
			lock (_sync)
			{
				if (_taskTable.IsTaskDeleted(serverTask))
					return (false, null);

				// A step waiting in a sequence runs only after the step it waits for.
				var copy = _taskTable.GetTask(serverTask.Guid);
				if (copy != null && !copy.IsExecuting && !_taskTable.ActualTasks.Contains(copy))
					return (false, copy);

				return _taskTable.CaptureTask(serverTask);
			}
		}

		private static (bool success, string errorText) Execute(ServerConnection connection, ServerTaskCopy copy, ServerTaskServiceData serviceData)
		{
			var serverTask = copy.ServerTask;
			var action = copy.Action;
			var processGuid = copy.GetProcessGuid();
			var stopwatch = Stopwatch.StartNew();
			var logManager = serviceData?.LoggingProcessTasks == true ? new ProcessWriteLogManager(connection) : null;
			var needBlock = action.IsNeedBlock;
			(bool success, string errorText) result = (false, null);
			Exception error = null;

			NotificationsManager.Context.Register(new TaskActionContext(serverTask, DateTime.Now));
			try
			{
				logManager?.Start(serverTask);

				if (needBlock)
					_taskTable.BlockTasksGroup(processGuid);

				action.Initialize();
				result = action.ExecuteImplement();

				// A finished step is done with: its server task goes.
				if (result.success)
					_threads.MarkForDelete(new[] { serverTask });
			}
			catch (Exception exception)
			{
				error = exception;
				_threads.UnmarkForDeleteTasks();
				WorkflowDispatcherLog.Write(connection, exception);

				// The process's exception handling takes the failure (an exception state, a mail to
				// the owner...); a task it took is done with, one it did not stays for a new run.
				if (action.Data != null && EventsManager.Exceptions.Throw(action.Data, exception))
					_threads.MarkForDelete(new[] { serverTask });

				result = (false, exception.Message);
			}
			finally
			{
				try
				{
					_threads.DeleteMarkedTasks();
				}
				finally
				{
					if (needBlock)
						_taskTable.UnblockTasksGroup(processGuid);

					lock (_sync)
					{
						_taskTable.UnlockSequenceTasks(copy);
						_taskTable.ReleaseTask(serverTask, false, stopwatch.Elapsed.TotalSeconds);
					}

					logManager?.End(serverTask, error);
					logManager?.Dispose();
					NotificationsManager.Context.Unregister();
				}
			}

			return result;
		}

		/// <summary>
		/// Takes the event service's due process tasks into the table (new ones added, known ones
		/// updated).
		/// </summary>
		private static void LoadTasks(ServerTaskServiceData serviceData, bool reload)
		{
			var tasks = _loader.GetTasks(reload, serviceData);
			if (tasks == null || tasks.IsEmpty || tasks.CreationTime <= _taskTable.UpdateTime)
				return;

			_threads.Registrator.Register(tasks);
			_taskTable.UpdateTime = tasks.CreationTime;
		}

		private static void OnTaskDeleted(object sender, ServerTaskServiceData.TaskDeletedEventArgs e)
		{
			lock (_sync)
			{
				foreach (var guid in e.GuidCollection)
				{
					var task = guid == Guid.Empty ? null : _taskTable.GetTask(guid);
					if (task != null)
						_taskTable.Remove(task.ServerTask);
				}

				_taskTable.OnTasksWereDeleted(e.GuidCollection);
			}
		}

		/// <summary>
		/// Adds loaded copies to the table (or updates the copies it holds) and takes them out.
		/// </summary>
		private sealed class TaskRegistrator : WorkflowDispatcherTaskRegistrator
		{
			private readonly TaskTable _table;

			public TaskRegistrator(TaskTable table)
			{
				_table = table;
			}

			public override void Register(ServerTaskCopyCollection taskCollection)
			{
				foreach (var task in taskCollection.Tasks)
				{
					var exist = _table.GetTask(task.ServerTask.Guid);
					if (exist != null)
					{
						// A copy running now keeps its state until it is released.
						if (!exist.IsExecuting)
							_table.UpdateItem(exist, task, _serviceData);
					}
					else if (!_table.IsTaskDeleted(task.ServerTask))
						_table.Add(task);
				}
			}

			public override void Unregister(ServerTaskCopy task)
			{
				_table.Remove(task.ServerTask);
			}
		}

		#endregion
	}
}
