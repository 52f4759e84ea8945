using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
    /// <summary>
    /// Представляет потокобезопасный список задач сервера
    /// </summary>
    internal sealed class ServerTaskHashSet : IDisposable
    {
        private const int DefaultTimeout = 60000;

        private readonly TaskTable _taskTable;
        /// <summary>
        /// Uniqueness follows ServerTaskCopy equality, so a second copy of the same ServerTask Guid
        /// is rejected by Add.
        /// </summary>
        private readonly HashSet<ServerTaskCopy> _tasks = new HashSet<ServerTaskCopy>();
        private readonly ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();

        public ServerTaskHashSet(TaskTable taskTable)
        {
            _taskTable = taskTable;
        }

        /// <summary>
        /// Количество задач в списке
        /// </summary>
        public int Count
        {
            get
            {
                using (new ReadLockSlimHelper(_sync, DefaultTimeout))
                {
                    return _tasks.Count;
                }
            }
        }

        /// <summary>
        /// Метод добавляет задачу в список задач сервера
        /// </summary>
        /// <param name="task">Задачи сервера</param>
        /// <returns>Признак добавления в список</returns>
        public bool Add(ServerTaskCopy task)
        {
            using (new WriteLockSlimHelper(_sync, DefaultTimeout))
            {
                return _tasks.Add(task);
            }
        }

        /// <summary>
        /// Метод удаляет задчу из списка задач сервера
        /// </summary>
        /// <param name="task">Задача сервера</param>
        /// <returns>Признак удаления из списка</returns>
        public bool Remove(ServerTaskCopy task)
        {
            using (new WriteLockSlimHelper(_sync, DefaultTimeout))
            {
                return _tasks.Remove(task);
            }
        }

        /// <summary>
        /// Метод проверят наличие задачи в списке
        /// </summary>
        /// <param name="task">Задача сервера</param>
        /// <returns>Признак наличия задачи в списке</returns>
        public bool Contains(ServerTaskCopy task)
        {
            using (new ReadLockSlimHelper(_sync, DefaultTimeout))
            {
                return _tasks.Contains(task);
            }
        }

        /// <summary>
        /// Метод возвращает копию списка задач сервера
        /// </summary>
        /// <returns>Коллекция задач сервера</returns>
        public ServerTaskCopy[] GetTasks()
        {
            using (new ReadLockSlimHelper(_sync, DefaultTimeout))
            {
                // Snapshot copy, so callers can iterate without holding the lock.
                return _tasks.ToArray();
            }
        }

        /// <summary>
        /// Метод получает первую задачу, готовую к выполнению, процесс которой можно заблокировать
        /// </summary>
        /// <param name="now">Дата отчета</param>
        /// <returns>Задача сервера</returns>
        public ServerTaskCopy GetAvailableTask(DateTime now)
        {
            using (new ReadLockSlimHelper(_sync, DefaultTimeout))
            {
                // A task that needs its process blocked is returned only if the task table allows
                // blocking it; the check runs under this set's read lock, and which of several
                // ready tasks is returned depends on hash set order.
                return _tasks.FirstOrDefault(t => t.IsAvailableForRun(now) && 
                                                 (!t.Action.IsNeedBlock || _taskTable.CanBlockProcess(t)));
            }
        }

        /// <summary>
        /// Метод получает первую асинхронную задачу процесса, готовую к выполнению
        /// </summary>
        /// <param name="now">Дата отчета</param>
        /// <param name="processGuid">Guid</param>
        /// <returns>Задача сервера</returns>
        public ServerTaskCopy GetAvailableAsyncTask(DateTime now, Guid processGuid)
        {
            using (new ReadLockSlimHelper(_sync, DefaultTimeout))
            {
                // Picks a ready asynchronous task of the given process; a processGuid of
                // Guid.Empty also matches async tasks with no process data.
                return _tasks.
                    FirstOrDefault(t =>
                        t.IsAsync &&
                        t.IsAvailableForRun(now) &&
                        t.GetProcessGuid() == processGuid);
            }
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            _sync.Dispose();

            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
