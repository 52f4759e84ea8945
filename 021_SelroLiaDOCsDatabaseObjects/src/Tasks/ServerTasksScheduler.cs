/*
 * Runs server tasks one at a time on a single background thread that owns a cloned database
 * gateway. AddTask queues a task under _syncRoot: the running task or equivalent queued tasks may
 * absorb it, and registered mergers then rework the queue. The task's markers, added to
 * TasksMarkers, let callers poll whether their work is still pending. The worker pops, executes
 * and clears each task, then waits on _taskNotEmptyQueueEvent until new work or StopService sets
 * it. Initialize must run before tasks are processed, and a stop cannot be undone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using NLog;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Tasks
{
	/// <summary>
	/// Класс позволяющий регистрировать в запускать задачи серверу в фоновом режиме.
	/// </summary>
	public static class ServerTasksScheduler
	{
		private static readonly Logger _logger = NLogHelper.Log;
		/// <summary>
		/// Set when the queue gains work or on stop; reset when the worker finds the queue empty.
		/// </summary>
		private static readonly ManualResetEventSlim _taskNotEmptyQueueEvent = new ManualResetEventSlim(false);
		/// <summary>
		/// The task the worker is executing, read by AddTask to let it absorb equivalent new tasks.
		/// </summary>
		private static IServerTask _runningTask { get; set; }
		private static readonly ManualResetEventSlim _stopServiceEvent = new ManualResetEventSlim(false);
		/// <summary>
		/// Guards _tasks, _runningTask, _merge and TotalExecuteTime.
		/// </summary>
		private static readonly object _syncRoot = new object();
		private static readonly List<IServerTasksMerge> _merge = new List<IServerTasksMerge>();
		/// <summary>
		/// Marker collection of tasks waiting on the server.
		/// </summary>
		public static ConcurrentHashSet<long> TasksMarkers { get; } = new ConcurrentHashSet<long>();
		private static readonly Queue<IServerTask> _tasks = new Queue<IServerTask>();
		/// <summary>
		/// Never reset, so Initialize starts at most one worker thread per process.
		/// </summary>
		private static volatile bool _initialized = false;
		/// <summary>
		/// Возвращает значение, указывающее, запущен ли поток выполнения задач
		/// </summary>
		public static bool Initialized => _initialized;
		private static DateTime _lastWriteLogDateTime = DateTime.Now;
		/// <summary>
		/// WriteExecuteLog writes the counters at most once per this period.
		/// </summary>
		private static TimeSpan _writeLogPeriod = TimeSpan.FromMinutes(5);

		private static volatile int Executed = 0;
		private static volatile int Replaced = 0;
		private static volatile int Skipped = 0;
		private static Int64 TotalExecuteTime = 0;

		/// <summary>
		/// Возвращает значение, указывающее есть ли задача с указанным маркером в очереди задач
		/// </summary>
		/// <param name="taskMarker">Маркер задачи.</param>
		/// <returns>Значение, указывающеее есть ли задача с указанным маркером в очереди задач</returns>
		public static bool IsTaskInQueue(long taskMarker) => TasksMarkers.Contains(taskMarker);

		/// <summary>
		/// Регистрирует объединитель задач.
		/// </summary>
		/// <param name="merge">Объединитель задач серверу.</param>
		public static void RegisterMerge(IServerTasksMerge merge)
		{
			if (merge == null)
			{
				throw new ArgumentNullException(nameof(merge));
			}

			lock (_syncRoot)
			{
				if (!_merge.Contains(merge))
				{
					_merge.Add(merge);
				}
			}
		}

		/// <summary>
		/// Инициализация потока, на котором будут выполняться задачи.
		/// </summary>
		/// <param name="database">База, в которой будут выполняться задачи.</param>
		public static void Initialize(DatabaseGateway database)
		{
			if (database == null)
			{
				throw new ArgumentNullException(nameof(database));
			}

			// The stop event is never reset, so after StopService the scheduler cannot be started
			// again.
			if (_stopServiceEvent.IsSet)
			{
				return;
			}

			if (Initialized)
			{
				return;
			}

			_initialized = true;
			_stopServiceEvent.Reset();
			// The worker clones the database passed as the start parameter; IsBackground lets the
			// process exit without waiting for it.
			new Thread(ProcessTasks)
			{
				Name       = "ServerTasksScheduler process thread",
				IsBackground = true
			}.Start(database);
		}

		/// <summary>
		/// Stops the background task execution thread.
		/// </summary>
		public static void StopService()
		{
			_stopServiceEvent.Set();
			// Setting the queue event as well wakes a worker blocked in Wait so it sees the stop
			// flag.
			_taskNotEmptyQueueEvent.Set();
		}

		/// <summary>
		/// Adds a task.
		/// Blocking until the task is completed.
		/// </summary>
		/// <param name="task">The task to be executed.</param>
		public static void ExecuteTask(ServerTask task)
		{
			long taskMarker = AddTask(task);
			// Polls every 5 ms until the worker removes the task's markers or the service stops; a
			// task absorbed into another returns only when that other task finishes.
			while (IsTaskInQueue(taskMarker) && !_stopServiceEvent.IsSet)
			{
				Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Removes all pending server tasks.
		/// </summary>
		public static void Clear()
		{
			lock (_syncRoot)
			{
				// TasksMarkers is not touched here; it is emptied the next time the worker finds
				// the queue empty.
				_tasks.Clear();
				_runningTask = null;
			}
		}

		private static long AddTask(ServerTask task)
		{
			if (task == null)
			{
				throw new ArgumentNullException(nameof(task));
			}

			lock (_syncRoot)
			{
				// Markers are registered before any replacement, so IsTaskInQueue is true as soon
				// as AddTask returns.
				TasksMarkers.UnionWith(task.TaskMarkers);
				// With an empty queue the task is queued directly, without the running-task or
				// replacement checks.
				if (_tasks.Count == 0)
				{
					_tasks.Enqueue(task);
					_taskNotEmptyQueueEvent.Set();
				}
				else
				{
					// When the running task can stand in for the new one, the new task is dropped
					// and its markers join the running task, so they clear when that task
					// finishes.
					if (_runningTask != null && task.CanBeReplacedBy(_runningTask))
					{
						_runningTask.TaskMarkers.UnionWith(task.TaskMarkers);
						_logger.Trace("ServerTasksScheduler.AddTask: the new task replaced by: {1} > {0}", _runningTask, task);
						return task.TaskMarker;
					}

					List<IServerTask> newTasks = GetReplacedTasks(task);
					newTasks = GetMergedTasks(newTasks);

					// The queue is rebuilt from the replaced and merged list; if the mergers
					// return nothing, the queue stays empty and the event is not set.
					_tasks.Clear();
					if (newTasks.Count > 0)
					{
						newTasks.ForEach(t => _tasks.Enqueue(t));
						_taskNotEmptyQueueEvent.Set();
					}
				}
			}

			return task.TaskMarker;
		}

		private static void ProcessTasks(object database)
		{
			var databaseGateway = (DatabaseGateway)database;
			if (_stopServiceEvent.IsSet)
			{
				return;
			}

			using (DatabaseGateway dbClone = databaseGateway.Clone())
			{
				lock (_syncRoot)
				{
					// Clears any earlier signal; the first iteration pops without waiting, so
					// tasks queued before this still run.
					_taskNotEmptyQueueEvent.Reset();
				}

				while (!_stopServiceEvent.IsSet)
				{
					// TryPopTask returns null on an empty queue and TryExecuteTask ignores null,
					// so a wake-up with no work only logs and waits again.
					TryExecuteTask(TryPopTask(), dbClone);
					WriteExecuteLog();
					// StopService also sets this event, so the loop then ends without waiting for
					// new work.
					_taskNotEmptyQueueEvent.Wait();
				}
			}
		}

		private static void WriteExecuteLog()
		{
			// Called only after loop iterations, so nothing is logged while the worker sleeps.
			if (DateTime.Now - _lastWriteLogDateTime <= _writeLogPeriod)
			{
				return;
			}

			_logger.Info("ServerTasksScheduler::Execute Log. Tasks: Executed={executed}; Replaced={replaced}; Skipped={skipped}", Executed, Replaced, Skipped);
			_lastWriteLogDateTime = DateTime.Now;
		}

		private static void TryExecuteTask(IServerTask task, DatabaseGateway database)
		{
			void ClearTaskResources(IServerTask removedTask)
			{
				if (removedTask == null)
				{
					return;
				}

				// Removing the task's markers releases ExecuteTask callers waiting on them.
				TasksMarkers.ExceptWith(removedTask.TaskMarkers);
				removedTask.Database = null;
				lock (_syncRoot)
				{
					_runningTask = null;
				}
			}

			if (task == null || database == null)
			{
				return;
			}

			DateTime startTime = DateTime.Now;
			Stopwatch stopWatch = Stopwatch.StartNew();
			try
			{
				lock (_syncRoot)
				{
					_runningTask = task;
				}

				try
				{
					_logger.Trace("ServerTasksScheduler.Execute: task started: {1} {0}", DateTime.Now, task);
					// The task runs against the worker's cloned gateway, which ClearTaskResources
					// detaches again.
					task.Database = database;
					// A task that reports it cannot execute is counted as skipped, and its markers
					// are still cleared.
					if(task.CanExecute)
					{
						task.RunSynchronously();
						Executed++;
						stopWatch.Stop();
						_logger.Trace("ServerTasksScheduler.Execute: task completed: #{2} {0} # {1} ms ({3})", DateTime.Now,
							            stopWatch.ElapsedMilliseconds, task.TaskMarker, stopWatch.Elapsed);
						lock (_syncRoot)
						{
							TotalExecuteTime += stopWatch.ElapsedMilliseconds;
						}
					}
					else
					{
						Skipped++;
						_logger.Trace("ServerTasksScheduler.Execute: task skipped: #{1} {0}", task, task.TaskMarker);
					}
				}
				finally
				{
					// This finally runs before the outer catch, so on an exception
					// ClearTaskResources runs twice, the second call repeating the same removals.
					ClearTaskResources(task);
				}
			}
			catch (Exception e)
			{
				stopWatch.Stop();
				_logger.Error("ServerTasksScheduler.Execute: {0} # {1} ms ({2})", startTime,
					stopWatch.ElapsedMilliseconds, stopWatch.Elapsed);

				_logger.Error("{0}{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
				if (e.InnerException != null)
				{
					_logger.Error("{0}{1}{2}", e.InnerException.Message, Environment.NewLine,
						e.InnerException.StackTrace);
				}

				ClearTaskResources(task);
			}
		}

		private static IServerTask TryPopTask()
		{
			IServerTask result = null;

			lock (_syncRoot)
			{
				if (_tasks.Count > 0)
				{
					result = _tasks.Dequeue();
				}
				else
				{
					// An empty queue means nothing is pending, so all markers are dropped and the
					// event reset, making the worker block until AddTask signals.
					TasksMarkers.Clear();
					_taskNotEmptyQueueEvent.Reset();
				}
			}

			return result;
		}

		private static List<IServerTask> GetReplacedTasks(IServerTask task)
		{
			var result = new List<IServerTask>();
			var wasReplaced = false;
			// Works on an array copy so queued tasks can be swapped and dropped by index before
			// the queue is rebuilt.
			IServerTask[] tasks = _tasks.ToArray();
			var removedTasks = new List<int>();
			for (var i = 0; i < tasks.Length; i++)
			{
				IServerTask t = tasks[i];
				if (!t.CanBeReplacedBy(task))
				{
					continue;
				}

				// Only the first match is replaced; later equivalent tasks are removed, and only
				// their markers are carried over.
				if (wasReplaced)
				{
					task.TaskMarkers.UnionWith(t.TaskMarkers);
					removedTasks.Add(i);
				}
				else
				{
					// Example: queue [A, B, C] where A and C can be replaced by N gives [N, B],
					// with N's rating raised by A's only and N carrying the markers of A and C;
					// with no match N is appended, giving [A, B, C, N].
					task.Rating += t.Rating;
					task.TaskMarkers.UnionWith(t.TaskMarkers);
					_logger.Trace("ServerTasksScheduler.AddTask: the queued task is replaced by the new: {0} > {1}", tasks[i], task);
					// The new task takes the first match's position instead of going to the end of
					// the queue.
					tasks[i] = task;
					Replaced++;
					wasReplaced = true;
				}
			}

			for (var i = 0; i < tasks.Length; i++)
			{
				if (!removedTasks.Contains(i))
				{
					result.Add(tasks[i]);
				}
			}

			if (!wasReplaced)
			{
				result.Add(task);
			}

			return result;
		}

		private static List<IServerTask> GetMergedTasks(List<IServerTask> tasks)
		{
			if (_merge.Count > 0)
			{
				// Mergers run in registration order, each receiving the previous one's output.
				_merge.ForEach(m =>
				{
					tasks = m.MergeGroups(tasks);
				});
			}

			return tasks;
		}
	}
}
