/*
 * Gives static access to the context of the server task that is currently executing, so process
 * task actions can reach the current task, its action and a text description of it. Context lazily
 * creates one shared ContextProvider on first read. CurrentTask and CurrentAction read through
 * that provider, and CurrentTask throws when no entry is current. GetServerTaskInfo reads the same
 * entry but returns a placeholder string instead of throwing.
 */
using System;

using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;

namespace SelroLia.DOCs.Model.Processes.Notification
{
    /// <summary>
    /// Базовый класс для менеджеров по серверным событиям.
    /// </summary>
    abstract class NotificationsManager
    {
        /// <summary>
        /// Lock object that guards only the one-time creation of _context.
        /// </summary>
        private static readonly object _lockContext = new();

        /// <summary>
        /// Created on first access to Context and then shared by every caller in the process.
        /// </summary>
        private static ContextProvider<TaskActionContext> _context;

        /// <summary>
        /// Контекст для серверных задач.
        /// </summary>
        public static ContextProvider<TaskActionContext> Context
        {
            get
            {
                // The field is read once into a local, so the null check and the return see the
                // same instance and the fast path skips the lock.
                var context = _context;
                if (context != null)
                    return context;

                lock (_lockContext)
                {
                    // Checked again under the lock because another thread may have created the
                    // provider between the unlocked check and taking the lock; without this check
                    // two providers could be created.
                    return _context ?? (_context = new ContextProvider<TaskActionContext>());
                }
            }
        }

        /// <summary>
        /// Текущая задача.
        /// </summary>
        public static ServerTask CurrentTask => Context.Current == null ? throw new InvalidOperationException() : Context.Current.Task;

        /// <summary>
        /// Текущее действие.
        /// </summary>
        public static ProcessesTaskAction CurrentAction => (ProcessesTaskAction)CurrentTask.Action;

        /// <summary>
        /// Получить информацию о текущем серверном задании.
        /// </summary>
        public static string GetServerTaskInfo()
        {
            // Null-conditional access means a missing current entry gives the placeholder text
            // below instead of the exception CurrentTask would throw.
            var serverTask = Context.Current?.Task;
            if (serverTask == null)
                return "Null server task";

            // Joins identity, state and run count into one line; the order of the arguments must
            // match the {0}..{5} placeholders.
            return string.Format("Server task. Id: {0} Guid: {1} Deleted: {2} Execute count: {3} Enabled: {4} Name: {5}"
                , serverTask.Id
                , serverTask.Guid
                , serverTask.IsDeleted
                , serverTask.ExecuteCount
                , serverTask.Enabled
                , serverTask.Name);
        }
    }
}
