/*
 * Caches the process tasks loaded through the service data. It reloads them only when asked, when
 * the cache is older than its span (five minutes by default), or when nothing has been loaded yet.
 * Each load keeps only tasks with a processes action and trigger that fall due within the coming
 * span, copied and stamped with the load time.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
    class WorkflowTaskLoader
    {
        /// <summary>
        /// Static, so all loader instances share one lock even though each keeps its own cache.
        /// </summary>
        private static readonly object _lockGetTasksObject = new object();
        private static readonly TimeSpan _defaultLoadDuration = new TimeSpan(0, 5, 0);
        internal WorkflowTaskLoader() : this(_defaultLoadDuration)
        {
        }

        internal WorkflowTaskLoader(TimeSpan loadDuration)
        {
            LastLoadSpan = loadDuration;
        }

        private ServerTaskCopyCollection LastLoadResult { get; set; }

        private DateTime LastLoadTime { get; set; }

        internal TimeSpan LastLoadSpan { get; private set; }

        internal ServerTaskCopyCollection GetTasks(bool needReloadTasks, ServerTaskServiceData serviceData)
        {
            lock (_lockGetTasksObject)
            {
                var currentTime = DateTime.Now;
                var runningDurationFromPreviuseLoading = currentTime - LastLoadTime;

                if (needReloadTasks || runningDurationFromPreviuseLoading > LastLoadSpan || LastLoadResult == null)
                    LoadTasks(serviceData);

                return LastLoadResult;
            }
        }

        private void LoadTasks(ServerTaskServiceData serviceData)
        {
            var loadingTime = DateTime.Now;
            // Tasks due up to one span ahead are taken; e.g. a load at 10:00 with a five-minute
            // span includes WaitUntil 10:04 but not 10:06.
            var periodEndTime = loadingTime + LastLoadSpan;

            try
            {
                var tasks = new List<ServerTaskCopy>();
                var loadedTask = serviceData.LoadedTasksFunc();
                foreach (var task in loadedTask)
                {
                    if (IsProcessTask(task, periodEndTime))
                    {
                        var copy = new ServerTaskCopy(task)
                        {
                            UpdateTime = loadingTime,
                        };

                        tasks.Add(copy);
                    }
                }

                LastLoadResult = new ServerTaskCopyCollection(tasks, loadingTime);
            }
            finally
            {
                // The time is recorded even when loading throws, so a failed reload is not
                // repeated until the span passes unless forced; with no result yet, the null check
                // in GetTasks still retries.
                LastLoadTime = loadingTime;
            }
        }

        private static bool IsProcessTask(ServerTask serverTask, DateTime loadingTime)
        {
            try
            {
                if (serverTask == null || !(serverTask.Action is ProcessesTaskAction))
                    return false;

                if (!(serverTask.Trigger is ProcessesTaskTrigger trigger))
                    return false;

                return loadingTime >= trigger.WaitUntil;
            }
            catch (Exception ex)
            {
                // A task that throws while being inspected is logged and skipped instead of
                // aborting the whole load.
                WorkflowDispatcherLog.Write(ex, "WorkflowTaskLoader");
                return false;
            }
        }
    }
}
