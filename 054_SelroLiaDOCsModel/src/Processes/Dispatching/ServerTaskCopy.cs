using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Notification.ServerTasks;

using ServerTaskInternal = SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
    /// <summary>
    /// Предоставляет копию задачи сервера в системе диспетчеризации
    /// </summary>
    internal class ServerTaskCopy
    {
        private ServerTaskInternal.ProcessesTaskAction _processAction;
        private ServerTaskInternal.ProcessesTaskTrigger _processTrigger;
        private List<ServerTaskCopy> _sequenceTasks;

        internal ServerTaskCopy(
            ServerTask serverTask)
        {
            ServerTask = serverTask ?? throw new ArgumentNullException(nameof(serverTask));
        }

        internal ServerTask ServerTask { get; }

        /// <summary>
        /// Cast once on first read and cached; a ServerTask whose Action is not a
        /// ProcessesTaskAction throws InvalidCastException here, and a null Action is cast to null
        /// and so is looked up again on every read.
        /// </summary>
        internal ServerTaskInternal.ProcessesTaskAction Action => _processAction ?? (_processAction = (ServerTaskInternal.ProcessesTaskAction)ServerTask.Action);

        /// <summary>
        /// Same lazy cast and cache as Action; a later change to ServerTask.Trigger is not seen
        /// once the cached value is set.
        /// </summary>
        internal ServerTaskInternal.ProcessesTaskTrigger Trigger => _processTrigger ?? (_processTrigger = (ServerTaskInternal.ProcessesTaskTrigger)ServerTask.Trigger);

        /// <summary>
        /// Является системной задачей.
        /// </summary>
        internal bool IsSystem => Action.IsSystem;

        /// <summary>
        /// Удалена в алгоритме диспетчеризации.
        /// </summary>
        internal bool IsDeleted { get; set; }

        /// <summary>
        /// Выполняется.
        /// </summary>
        internal bool IsExecuting { get; set; }

        /// <summary>
        /// Заблокирована.
        /// </summary>
        internal bool IsBlocked { get; set; }

        /// <summary>
        /// Асинхронна (из асинхронного процесса);
        /// </summary>
        internal bool IsAsync { get; set; }

        /// <summary>
        /// Последовательные задачи для управление процессами в которых указана последовательность задач.
        /// </summary>
        internal List<ServerTaskCopy> SequenceTasks
        {
            // Created on first read, so callers can always enumerate or add without a null check;
            // assigning null resets it to a fresh empty list on the next read.
            get => _sequenceTasks ?? (_sequenceTasks = new List<ServerTaskCopy>());
            set => _sequenceTasks = value;
        }

        /// <summary>
        /// Дата обновления задачи сервера.
        /// </summary>
        internal DateTime UpdateTime { get; set; }

        /// <summary>
        /// Проверка, доступна ли задача к выполнению
        /// </summary>
        /// <returns>Признак, доступна ли задача к выполнению</returns>
        internal bool CanExecuteTask() => !IsDeleted &&
                                          !ServerTask.IsDeleted &&
                                          !IsExecuting &&
                                          ServerTask.Enabled;

        /// <summary>
        /// Метод проверяет, доступна ли задача для выполнения
        /// </summary>
        /// <param name="now">Текущее время</param>
        /// <returns>Доступна ли задача для выполнения</returns>
        internal bool IsAvailableForRun(DateTime now) => now >= Trigger.WaitUntil && CanExecuteTask();

        /// <summary>
        /// Refreshes the wrapped ServerTask from storage; a task already marked deleted is left as
        /// is, and nothing changes when the lookup finds no stored task.
        /// </summary>
        internal void UpdateServerTask(
            ServerTaskServiceData serviceData)
        {
            if (ServerTask.IsDeleted)
            {
                return;
            }

            // Tasks with a positive Id are looked up by Id, others (not yet stored, Id zero or
            // less) by Guid.
            var task = ServerTask.Id > 0
                ? serviceData.FindTaskByIdFunc(ServerTask.Id)
                : serviceData.FindTaskByGuidFunc(ServerTask.Guid);
            
            if (task != null)
            {
                serviceData.UpdateTaskFunc(ServerTask, task);
            }
        }

        /// <summary>
        /// Метод возвращает guid процесса ассоциированного с задачей для асинхронных задач
        /// </summary>
        /// <returns>guid процесса</returns>
        internal Guid GetProcessGuid() => Action?.Data?.ProcessGuid is Guid guid ? guid : Guid.Empty;

        /// <summary>
        /// Метод возвращает guid процедуры ассоциированной с задачей для уменьшения блокировки процесса
        /// </summary>
        /// <returns>guid процедуры</returns>
        internal Guid GetProcedureGuid()
        {
            var actionData = Action?.Data;

            if (actionData == null)
            {
                return Guid.Empty;
            }

            // An explicit ProcedureGuid wins; otherwise the process's storage procedure Guid is
            // used, and Guid.Empty when either is absent.
            return actionData.ProcedureGuid != Guid.Empty
                ? actionData.ProcedureGuid
                : (actionData.Process?.StorageProcedure?.Guid ?? Guid.Empty);
        }

        /// <summary>
        /// Метод очищает кеш данных из вложенных задач
        /// </summary>
        public void ClearDataCache(bool unregisterData = true)
        {
            // Recurses into sequence tasks, so a cycle in SequenceTasks would never end.
            Action.ClearDataCache(unregisterData);

            foreach (var task in SequenceTasks)
            {
                task.ClearDataCache(unregisterData);
            }
        }

        #region Overrides of Object

        /// <summary>
        /// Identity is the ServerTask Guid, so two copies of the same task count as one in hash
        /// sets; equality compares only hash codes.
        /// </summary>
        public override int GetHashCode() => ServerTask.Guid.GetHashCode();

        public override bool Equals(object obj) => obj is ServerTaskCopy e && GetHashCode() == e.GetHashCode();

        public override string ToString() => $"Id:{ServerTask.Id} Del: {ServerTask.IsDeleted} Name: {ServerTask.Name}";
        #endregion
    }
}
