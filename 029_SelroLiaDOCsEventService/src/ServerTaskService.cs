/*
 * Schedules and runs server tasks. WorkerThread connects, loads the task list into a cache and
 * builds a queue of TaskItem entries ordered by next ExecuteTime, and it reloads that list
 * whenever the connection is restored or a 60-second wait passes with no action running.
 * WaitThread takes due items off the head of the queue while fewer than _maxExecuteCount actions
 * are running and hands each one to the thread pool. There, ExecuteActionThread runs the action
 * and reports the result, and AfterExecuteTask puts the item back at its next time.
 * NotifyTaskChanged and NotifyTaskDeleted patch the cache and queue in place, all under _rootSync,
 * and _stopWaitEvent wakes WaitThread whenever the queue head may have changed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.EventService.Services;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Plugins;
using ServerTask = SelroLia.DOCs.Model.Notification.ServerTasks.ServerTask;

namespace SelroLia.DOCs.EventService
{
    internal sealed class ServerTaskService : TaskService, IDisposable
    {
        /// <summary>
        /// StopWorkerThread sets this flag, and every thread reads it without the lock; each loop
        /// and callback checks it so it can return early.
        /// </summary>
        private volatile bool _stopped;

        /// <summary>
        /// Guards _queue, _tasks and _manager, along with each item's Node and ExecuteTime;
        /// WorkerThread, WaitThread, both Notify methods and AfterExecuteTask all take this lock.
        /// </summary>
        private readonly object _rootSync = new object();
        private readonly ServerTaskServiceData _serviceData;

        /// <summary>
        /// Manual-reset, so a Set from OnConnectionRestored or StopWorkerThread stays signalled
        /// until WorkerThread resets it at the top of its next pass.
        /// </summary>
        private readonly ManualResetEvent _connectionEvent = new ManualResetEvent(false);
        private readonly TimeSpan _connectionWaitTime = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Auto-reset: each Set releases one wait in WaitThread, which then recomputes its sleep
        /// from the new queue head.
        /// </summary>
        private readonly AutoResetEvent _stopWaitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Counts actions handed to the thread pool and not yet finished; WaitThread raises it, and
        /// each path of ExecuteActionThread lowers it exactly once.
        /// </summary>
        private long _executeCount;

        private readonly int _maxExecuteCount;
        private readonly bool _loggingServerTasks;

        /// <summary>
        /// Kept sorted ascending by ExecuteTime; each queued item's Node points to its own node,
        /// and an item taken out to run has Node set to null.
        /// </summary>
        private readonly LinkedList<TaskItem> _queue = new LinkedList<TaskItem>();
        /// <summary>
        /// Holds one entry per task id that has a next run time, whether the item is queued or
        /// running, so ProcessTask and AfterExecuteTask can find the item for a task.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskItem> _items = new ConcurrentDictionary<int, TaskItem>();
        /// <summary>
        /// Caches the tasks loaded from the server; the service data delegates search it by id or
        /// guid.
        /// </summary>
        private readonly ServerTaskCollection _tasks = new ServerTaskCollection();

        private EventServiceServerTaskManager _manager;
        private bool _isLoadedTasks = false;

        public ServerTaskService(EventServerService owner, int taskThreadCount, bool loggingServerTasks, bool loggingProcessTasks)
            : base(owner)
        {
            // A thread count of 0 or less falls back to 1, so at least one action can always run.
            _maxExecuteCount = taskThreadCount > 0 ? taskThreadCount : 1;
            _loggingServerTasks = loggingServerTasks;

            // Task actions receive this object through the execution context, and through it they
            // reach the cache, the stop flag and the update call.
            _serviceData = new ServerTaskServiceData(
                LoadedTasksFunc,
                FindTaskByIdFunc,
                FindTaskByGuidFunc,
                GetIsStoppedFunc,
                UpdateTask,
                loggingProcessTasks);
        }

        #region Delegates

        private ServerTask[] LoadedTasksFunc()
        {
            // Tasks flagged as deleted are hidden, and an empty array is returned when
            // WhereToArray yields null.
            return _tasks.WhereToArray(t => !t.IsDeleted) ?? Array.Empty<ServerTask>();
        }

        private ServerTask FindTaskByIdFunc(int id)
        {
            ServerTask task = _tasks.Find(id);
            // A deleted task counts as not found, the same as in FindTaskByGuidFunc.
            return task == null || task.IsDeleted ? null : task;
        }

        private ServerTask FindTaskByGuidFunc(Guid guid)
        {
            ServerTask task = _tasks.Find(guid);
            return task == null || task.IsDeleted ? null : task;
        }

        private bool GetIsStoppedFunc()
        {
            return _stopped;
        }

        private void UpdateTask(ServerTask task, ServerTask actualTask)
        {
            EventServiceServerTaskManager.Update(task, actualTask);
        }

        #endregion

        #region Properties

        private long ExecuteCount
        {
            // Interlocked.Read gives an atomic read of the 64-bit count without taking the lock.
            get { return Interlocked.Read(ref _executeCount); }
        }

        #endregion

        public override void WorkerThread()
        {
            // The flag and both collections are reset, so a restarted worker begins with an empty
            // schedule.
            _stopped = false;

            _queue.Clear();
            _items.Clear();

            // The dispatcher runs on its own pool thread for the life of the service; it sees a
            // filled queue once the load below signals _stopWaitEvent.
            ThreadPool.QueueUserWorkItem(WaitThread);

            bool connectionRestoredSubscribed = false;
            _manager = new EventServiceServerTaskManager(ServerGateway.Connection);

            do
            {
                // The event is reset before connecting, so a restore signalled during this pass
                // still cuts the next 60-second wait short.
                _connectionEvent.Reset();

                try
                {
                    if (Connect())
                    {
                        // The handler is attached once, on the first successful connection, and
                        // detached after the loop ends.
                        if (!connectionRestoredSubscribed)
                        {
                            ServerGateway.ConnectionRestored += OnConnectionRestored;
                            connectionRestoredSubscribed = true;
                        }

                        // A reload happens after a failed connection and, beyond that, on every
                        // pass where no action is running, so the full list is refreshed about
                        // every 60 seconds while the service is idle.
                        if (!_isLoadedTasks || ExecuteCount <= 0)
                        {
                            lock (_rootSync)
                            {
                                List<ServerTask> tasks = _manager.GetTasks();
                                _tasks.ReplaceWith(tasks);
                                _isLoadedTasks = true;

                                List<TaskItem> items = new List<TaskItem>(tasks.Count);

                                foreach (ServerTask task in tasks)
                                {
                                    // ProcessTask skips disabled tasks and tasks with no next run,
                                    // and it updates items that already exist in _items.
                                    TaskItem item = ProcessTask(task);
                                    if (item != null)
                                        items.Add(item);
                                }

                                // The queue is rebuilt from scratch: it is cleared, then the
                                // sorted items are appended, and each one gets its Node.
                                _queue.Clear();
                                // Sorting uses TaskItem.CompareTo (ascending ExecuteTime), which
                                // keeps the earliest due item at the head.
                                items.Sort();

                                foreach (TaskItem item in items)
                                    item.Node = _queue.AddLast(item);

                                // Wakes WaitThread so it measures its wait against the new head.
                                _stopWaitEvent.Set();
                            }
                        }
                    }
                    else
                    {
                        // Marking the list as not loaded forces a full reload on the next pass
                        // that connects.
                        _isLoadedTasks = false;
                    }
                }
                catch (Exception e)
                {
                    EventServerService.NLog.Error(e, e.Message);
                }

                // Sleeps up to 60 seconds; OnConnectionRestored or StopWorkerThread can end the
                // wait early.
                _connectionEvent.WaitOne(_connectionWaitTime);

            } while (!_stopped);

            if (connectionRestoredSubscribed)
                ServerGateway.ConnectionRestored -= OnConnectionRestored;
        }

        #region Notify

        public void NotifyTaskChanged(SelroLia.DOCs.Data.ServerTask data)
        {
            if (_stopped)
                return;

            lock (_rootSync)
            {
                // WorkerThread creates _manager, so a notification that arrives before that is
                // ignored.
                if (_manager == null)
                    return;

                try
                {
                    ServerTask task = _manager.GetTask(data);
                    if (task == null)
                        return;

                    // The old copy is removed without the deleted flag, and the fresh copy takes
                    // its place in the cache.
                    RemoveCachedTask(task.Id, false);
                    _tasks.Add(task);

                    // A null item means the task is disabled, has no next run, or is running now;
                    // in each of these cases TaskChanged is not raised.
                    TaskItem item = ProcessTask(task);
                    if (item == null)
                        return;

                    // The item is taken out first so it can never be in the queue twice.
                    RemoveItemInQueue(item);

                    // The item goes right after the last queued item due no later than itself, or
                    // to the front if there is none, which keeps the queue sorted with ties in
                    // arrival order. Example: with times 10:00, 10:05, 10:05, 10:20, a new time of
                    // 10:05 lands after the second 10:05.
                    TaskItem lastMinItem = _queue.LastOrDefault(i => i.ExecuteTime <= item.ExecuteTime && i.Node != null);
                    item.Node = lastMinItem == null
                        ? _queue.AddFirst(item)
                        : _queue.AddAfter(lastMinItem.Node, item);

                    _serviceData.RaiseTaskChanged(task);
                    // The head may now be earlier, so WaitThread recomputes its wait.
                    _stopWaitEvent.Set();
                }
                catch (Exception e)
                {
                    EventServerService.NLog.Error(e, e.Message);
                }
            }
        }

        public void NotifyTaskDeleted(int[] ids)
        {
            if (ids.IsNullOrEmpty())
                return;

            if (_stopped)
                return;

            lock (_rootSync)
            {
                try
                {
                    // The guids array lines up with ids by index; a task missing from the cache
                    // leaves Guid.Empty in its slot.
                    Guid[] guids = new Guid[ids.Length];
                    for (int i = 0; i < ids.Length; i++)
                    {
                        int id = ids[i];
                        // The task is flagged deleted before it is dropped, so any code holding
                        // the same task object sees IsDeleted and neither reports nor requeues it.
                        guids[i] = RemoveCachedTask(id, true);
                        RemoveQueueTask(id);
                    }

                    _serviceData.RaiseTaskDeleted(ids, guids);
                }
                catch (Exception e)
                {
                    EventServerService.NLog.Error(e, e.Message);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the item the caller should queue, or null when the task must not be queued now;
        /// an existing item gets the new task and a next time recomputed from task.LastExecuteTime.
        /// </summary>
        private TaskItem ProcessTask(ServerTask task)
        {
            if (_stopped || task == null)
                return null;

            TaskItem item;
            int id = task.Id;

            if (_items.TryGetValue(id, out item))
            {
                item.Task = task;
                item.RefreshExecuteTime(task.LastExecuteTime);

                // DateTime.MaxValue from the trigger means no further run; an item with that time,
                // or one for a disabled task, leaves both the queue and _items.
                if (item.ExecuteTime == DateTime.MaxValue || !task.Enabled)
                {
                    RemoveItemInQueue(item);
                    _items.TryRemove(id, out _);
                    return null;
                }
                else if (item.Executing)
                {
                    return null;
                }
            }
            else
            {
                item = new TaskItem
                {
                    Task = task
                };

                item.RefreshExecuteTime(task.LastExecuteTime);

                // A new item for a task that cannot run is not tracked at all.
                if (item.ExecuteTime == DateTime.MaxValue || !task.Enabled)
                    return null;

                // The update function returns the new item, so it overwrites any entry added since
                // the TryGetValue check.
                _items.AddOrUpdate(id, item, (key, existingItem) => item);
            }

            return item;
        }

        /// <summary>
        /// Returns the guid of the removed task, or Guid.Empty when the id is not in the cache.
        /// </summary>
        private Guid RemoveCachedTask(int id, bool notifyDeleted = false)
        {
            if (_tasks == null)
                return Guid.Empty;

            ServerTask task = _tasks.Find(id);
            if (task == null)
                return Guid.Empty;

            if (notifyDeleted)
                EventServiceServerTaskManager.SetIsDeleted(task);

            _tasks.Remove(task);
            return task.Guid;
        }

        private void RemoveQueueTask(int id)
        {
            // A linear scan by task id; a task that is running or not queued yields null, which
            // RemoveItemInQueue ignores, yet the _items entry is still removed.
            TaskItem item = _queue.FirstOrDefault(i => i.Task.Id == id);
            RemoveItemInQueue(item);

            _items.TryRemove(id, out _);
        }

        private void RemoveItemInQueue(TaskItem item)
        {
            if (item == null)
                return;

            // Removal through Node takes constant time; without a Node, the item is removed by
            // value, and nothing changes if it is absent.
            if (item.Node != null)
            {
                _queue.Remove(item.Node);
                item.Node = null;
            }
            else
            {
                _queue.Remove(item);
            }
        }

        private void OnConnectionRestored(object sender, EventArgs e)
        {
            // Ends WorkerThread's wait so it reconnects and reloads without waiting the full 60
            // seconds.
            _connectionEvent.Set();
        }

        #region Queue Execute

        private void WaitThread(object state)
        {
            ProductConfiguration.SetCurrentThreadCulture();

            while (true)
            {
                if (_stopped)
                    return;

                // This is the longest sleep between checks, used when the queue is empty or the
                // head is far off.
                TimeSpan waitTime = TimeSpan.FromMinutes(5);

                lock (_rootSync)
                {
                    // Dispatch continues while the head is due and a slot is free; each step
                    // removes the head, so the condition is re-read every time.
                    while (_queue.Count > 0 && _queue.First.Value.ExecuteTime <= DateTime.Now && ExecuteCount < _maxExecuteCount)
                    {
                        if (_stopped)
                            return;

                        LinkedListNode<TaskItem> node = _queue.First;
                        TaskItem item = node.Value;

                        if (item.Task != null)
                        {
                            // A disabled or deleted head is dropped without running, and its
                            // _items entry stays.
                            if (!item.Task.Enabled || item.Task.IsDeleted)
                            {
                                _queue.Remove(node);
                                continue;
                            }
                        }

                        // A queued item should have its Node, should not be running, and should
                        // have a task; any other head is removed and logged instead of run.
                        if (item.Node == null || item.Executing || item.Task == null)
                        {
                            _queue.Remove(node);

                            StringBuilder builder = new StringBuilder("Error remove task in queue: ");
                            if (item.Node == null)
                            {
                                builder.Append("item.Node == null");
                            }
                            else if (item.Executing)
                            {
                                builder.Append("item.Executing");
                            }
                            else if (item.Task == null)
                            {
                                builder.Append("item.Task == null");
                            }

                            builder.AppendLine();

                            if (item.Task != null)
                                builder.AppendLine($"{item.Task.Name} [{item.Task.Guid}]");

                            EventServerService.NLog.Error(builder.ToString());
                        }
                        else
                        {
                            // Node set to null and Executing set to true mark the item as running
                            // until AfterExecuteTask clears them; the counter is raised here,
                            // under the lock, before the work is queued.
                            _queue.Remove(node);
                            item.Node = null;
                            item.Executing = true;
                            Interlocked.Increment(ref _executeCount);

                            ThreadPool.QueueUserWorkItem(ExecuteActionThread, item);
                        }
                    }

                    if (_queue.Count > 0)
                    {
                        // With every slot in use, the thread polls every half second because a
                        // finishing action does not signal _stopWaitEvent; otherwise it sleeps
                        // until the head is due, capped at 5 minutes. Example: a head due in 90
                        // seconds gives a 90-second wait, and one due in 20 minutes gives 5
                        // minutes.
                        waitTime = ExecuteCount >= _maxExecuteCount
                            ? TimeSpan.FromSeconds(0.5)
                            : TimeSpan.FromTicks(Math.Min(waitTime.Ticks, (_queue.First.Value.ExecuteTime - DateTime.Now).Ticks));
                    }
                }

                // If the head became due in the meantime, the wait is zero or negative and the
                // loop runs again at once.
                if (waitTime.Ticks > 0)
                    _stopWaitEvent.WaitOne(waitTime);
            }
        }

        private void ExecuteActionThread(object state)
        {
            // After a stop, the item is not returned to the queue and stays marked as running.
            if (_stopped)
            {
                Interlocked.Decrement(ref _executeCount);
                return;
            }

            ServerTask task = ((TaskItem)state).Task;
            // The start time serves both as the reported execution time and as the base for the
            // next run time.
            DateTime now = DateTime.Now;

            if (task.IsDeleted)
            {
                Interlocked.Decrement(ref _executeCount);
            }
            else
            {
                TaskActionResult executeResult = ExecuteTask(task, now);
                OnTaskExecuted(task, now, executeResult);
            }

            AfterExecuteTask(task, now);
        }

        private TaskActionResult ExecuteTask(ServerTask task, DateTime executeTime)
        {
            ProductConfiguration.SetCurrentThreadCulture();

            try
            {
                TaskActionContext context = new TaskActionContext(task, executeTime);
                // Actions find the service data under the "ServiceData" key and can use it to look
                // up tasks or check whether the service is stopping.
                context["ServiceData"] = _serviceData;
                return task.Action.Execute(context);
            }
            catch (Exception e)
            {
                // An exception becomes a failed result holding the exception text, so the caller
                // always has a result to report.
                return new TaskActionResult(ExceptionHelper.ExceptionToString(e, null, null, true, true, true), false);
            }
            finally
            {
                // Frees the slot even when the action throws, then calls
                // GarbageCollectorRunner.Collect after every run.
                Interlocked.Decrement(ref _executeCount);
                GarbageCollectorRunner.Collect();
            }
        }

        private void OnTaskExecuted(ServerTask task, DateTime executeTime, TaskActionResult result)
        {
            // A null result text is logged and sent as an empty string.
            string resultString = result.Result ?? string.Empty;

            if (_loggingServerTasks)
            {
                // Placeholder {0} is the line break, so the message spans four lines.
                EventServerService.NLog.Info(
                    "Server Task executed. Id: {1} IsDeleted: {2} Enabled: {3} ExecuteTime: {4} User: '{5}'{0}" +
                    "Guid: {6} Action: '{7}'{0}" +
                    "Name: '{8}'{0}" +
                    "Result: '{9}'", Environment.NewLine,
                    task.Id, task.IsDeleted, task.Enabled, executeTime, task.User,
                    task.Guid, task.Action?.GetType().Name,
                    task.Name,
                    resultString);
            }

            // A task deleted while it ran is logged but not reported.
            if (task.IsDeleted)
                return;

            // Server stays null until a client passes IsConnecting with a valid token; until then
            // the result is dropped.
            ServerExchangeServerImpl.Server?.OnTaskExecuted.Write(new TaskExecutedData(task.Guid, result.Success, executeTime, resultString));
        }

        private void AfterExecuteTask(ServerTask task, DateTime now)
        {
            lock (_rootSync)
            {
                // An item removed from _items while its task ran, whether by deletion or by
                // ProcessTask after a disable, is not requeued.
                if (_items.TryGetValue(task.Id, out TaskItem item))
                {
                    item.Executing = false;
                    // The next time counts from the run's start, not its end, and uses the trigger
                    // of item.Task, which ProcessTask may have replaced during the run.
                    item.RefreshExecuteTime(now);

                    if (task.IsDeleted || item.ExecuteTime == DateTime.MaxValue)
                    {
                        _items.TryRemove(task.Id, out _);
                        return;
                    }

                    // Walks from the head to the first item due strictly later and inserts before
                    // it, so equal times keep arrival order; reaching the end appends the item.
                    // Example: with times 10:00 and 10:15, a next time of 10:15 puts the item
                    // last.
                    LinkedListNode<TaskItem> lastNode = _queue.First;
                    while (true)
                    {
                        if (lastNode == null)
                        {
                            item.Node = _queue.AddLast(item);
                            return;
                        }

                        if (item.ExecuteTime < lastNode.Value.ExecuteTime)
                        {
                            item.Node = _queue.AddBefore(lastNode, item);
                            return;
                        }

                        lastNode = lastNode.Next;
                    }
                }
            }
        }

        /// <summary>
        /// A scheduling entry for one task, holding its next run time, whether it is running, and
        /// its own node in _queue while queued.
        /// </summary>
        private class TaskItem : IComparable<TaskItem>
        {
            public ServerTask Task { get; set; }
            public LinkedListNode<TaskItem> Node { get; set; }

            private bool _executing;
            public DateTime ExecuteTime { get; private set; }

            private readonly object _executingSync = new object();

            /// <summary>
            /// Trigger.GetExecuteTime turns the last run time into the next one; callers treat
            /// DateTime.MaxValue as no further run.
            /// </summary>
            public void RefreshExecuteTime(DateTime lastExecuteTime)
            {
                ExecuteTime = Task.Trigger.GetExecuteTime(lastExecuteTime);
            }

            /// <summary>
            /// The dispatcher and pool threads both read and write this flag, so every access goes
            /// through a lock.
            /// </summary>
            public bool Executing
            {
                get
                {
                    lock (_executingSync)
                    {
                        return _executing;
                    }
                }
                set
                {
                    lock (_executingSync)
                    {
                        _executing = value;
                    }
                }
            }

            public override string ToString()
            {
                // A missing task shows as Error in place of the id.
                return $"Id: {(Task == null ? "Error" : Task.Id.ToString())} {ExecuteTime} {Executing}";
            }

            #region IComparable<TaskItem>

            /// <summary>
            /// Orders by ExecuteTime alone; List.Sort uses it when the queue is rebuilt.
            /// </summary>
            public int CompareTo(TaskItem other)
            {
                return ExecuteTime.CompareTo(other.ExecuteTime);
            }

            #endregion
        }

        #endregion

        #region Stop

        /// <summary>
        /// Sets the flag first so the woken threads see it, raises Stopping through the service
        /// data for running actions, then wakes WorkerThread and WaitThread so both exit promptly.
        /// </summary>
        public override void StopWorkerThread()
        {
            _stopped = true;
            _serviceData.RaiseStopping();
            _connectionEvent.Set();
            _stopWaitEvent.Set();
        }

        #endregion

        public void Dispose()
        {
            // Only the two wait handles are released.
            _connectionEvent?.Dispose();
            _stopWaitEvent?.Dispose();
        }
    }
}
