/*
 * Extension methods on DOCsAccount that find and cancel process mail tasks. Each lookup builds a
 * Filter on the account's connection and adds MailTerm conditions on the process, process action
 * or active action guid, plus the executing statuses where asked. It then loads tasks through
 * GetTasks and keeps only those of the requested type. Cancelling by process runs at once through
 * CancelTasks, while cancelling by process action only enqueues guids in one static queue that
 * later cancels them in packets per account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Processes.Mail
{
    public static class DOCsAccountExtensions
    {
        /// <summary>
        /// Returns the tasks of one process. A Guid.Empty process yields an empty list without a
        /// query, while a null account throws. With onlyExecutingTasks, the extra status term
        /// narrows the result to New, InProgress and Suspended tasks.
        /// </summary>
        public static List<TMailTask> GetProcessTasks<TMailTask>(this DOCsAccount account, Guid processGuid, bool onlyExecutingTasks = false, ReferencesStorage? storage = null)
            where TMailTask : ProcessMailTask
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            if (processGuid == Guid.Empty)
                return new List<TMailTask>();

            // The list is built inside the using block, so the tasks are fully loaded before the
            // filter is disposed.
            using (Filter filter = new Filter(account.Connection))
            {
                filter.Terms.Add(new MailTerm(ProcessMailTaskFields.ProcessGuid, ComparisonOperator.Equal, processGuid));

                if (onlyExecutingTasks)
                    filter.Terms.Add(new MailTerm(MailTaskFields.Status, ComparisonOperator.IsOneOf, ExecutingStatuses));

                TaskLoadSettings settings = new TaskLoadSettings() { Filter = filter, Storage = storage };
                // OfType drops loaded tasks that are not TMailTask instead of failing, so asking
                // for a narrower type can return fewer items than the server matched.
                return account.GetTasks(settings)
                    .OfType<TMailTask>()
                    .ToList();
            }
        }

        /// <summary>
        /// Метод возвращает коллецию заданий по заданному процессу
        /// </summary>
        /// <param name="account">Сервер РС, к которому выполнить запрос</param>
        /// <param name="processGuid">Guid процесса</param>
        /// <param name="onlyExecutingTasks">Возвращать только отправленные/принятые задания?</param>
        /// <returns>Коллекция задний. Если процесс не будет найден, то вернется пустая коллекция</returns>
        public static List<ProcessMailTask> GetProcessTasks(this DOCsAccount account, Guid processGuid, bool onlyExecutingTasks = false, ReferencesStorage? storage = null)
        {
            return GetProcessTasks<ProcessMailTask>(account, processGuid, onlyExecutingTasks, storage);
        }

        /// <summary>
        /// Метод отменяет все задния заданного процесса
        /// </summary>
        /// <param name="account">Сервер РС, к которому выполнить запрос</param>
        /// <param name="processGuid">Guid процесса</param>
        internal static void CancelProcessTasks(this DOCsAccount account, Guid processGuid)
        {
            // Cancels synchronously and matches every task of the process, since no status term is
            // added to the filter.
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            if (processGuid == Guid.Empty)
                return;

            using (Filter filter = new Filter(account.Connection))
            {
                filter.Terms.Add(new MailTerm(ProcessMailTaskFields.ProcessGuid, ComparisonOperator.Equal, processGuid));

                account.CancelTasks(filter);
            }
        }

        /// <summary>
        /// Unlike the process and process action lookups, active action lookups always restrict to
        /// the executing statuses; there is no flag to include other tasks.
        /// </summary>
        public static List<TMailTask> GetActiveActionTasks<TMailTask>(this DOCsAccount account, Guid activeActionGuid, ReferencesStorage? storage = null)
            where TMailTask : ProcessMailTask
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            if (activeActionGuid == Guid.Empty)
                return new List<TMailTask>();

            using (Filter filter = new Filter(account.Connection))
            {
                filter.Terms.Add(new MailTerm(MailTaskFields.Status, ComparisonOperator.IsOneOf, ExecutingStatuses));
                filter.Terms.Add(new MailTerm(ProcessMailTaskFields.ActiveActionGuid, ComparisonOperator.Equal, activeActionGuid));

                TaskLoadSettings settings = new TaskLoadSettings() { Filter = filter, Storage = storage };
                return account.GetTasks(settings)
                    .OfType<TMailTask>()
                    .ToList();
            }
        }

        /// <summary>
        /// Метод возвращает задания активного действия
        /// </summary>
        public static List<ProcessMailTask> GetActiveActionTasks(this DOCsAccount account, Guid activeActionGuid, ReferencesStorage? storage = null)
        {
            return GetActiveActionTasks<ProcessMailTask>(account, activeActionGuid, storage);
        }

        /// <summary>
        /// Input rules differ from the single-guid overload. A null sequence or any Guid.Empty
        /// element throws ArgumentException, while an empty sequence returns an empty list. For
        /// example, {a, Guid.Empty} throws and {} returns no tasks.
        /// </summary>
        public static List<TMailTask> GetActiveActionTasks<TMailTask>(this DOCsAccount account, IEnumerable<Guid> activeActionGuids, ReferencesStorage? storage = null)
            where TMailTask : ProcessMailTask
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            if (activeActionGuids == null || activeActionGuids.Any(g => g == Guid.Empty))
                throw new ArgumentException("activeActionGuids");

            if (!activeActionGuids.Any())
                return new List<TMailTask>();

            using (Filter filter = new Filter(account.Connection))
            {
                filter.Terms.Add(new MailTerm(MailTaskFields.Status, ComparisonOperator.IsOneOf, ExecutingStatuses));
                // IsOneOf matches, in one query, a task whose active action guid is any of the
                // given guids.
                filter.Terms.Add(new MailTerm(ProcessMailTaskFields.ActiveActionGuid, ComparisonOperator.IsOneOf, activeActionGuids));

                TaskLoadSettings settings = new TaskLoadSettings() { Filter = filter, Storage = storage };
                return account.GetTasks(settings)
                    .OfType<TMailTask>()
                    .ToList();
            }
        }

        /// <summary>
        /// Метод возвращает задания заданных активных действий
        /// </summary>
        public static List<ProcessMailTask> GetActiveActionTasks(this DOCsAccount account, IEnumerable<Guid> activeActionGuids, ReferencesStorage? storage = null)
        {
            return GetActiveActionTasks<ProcessMailTask>(account, activeActionGuids, storage);
        }

        /// <summary>
        /// Same shape as GetProcessTasks, but the match is on the process action guid.
        /// </summary>
        public static List<TMailTask> GetProcessActionTasks<TMailTask>(this DOCsAccount account, Guid processActionGuid, bool onlyExecutingTasks = false, ReferencesStorage? storage = null)
            where TMailTask : ProcessMailTask
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            if (processActionGuid == Guid.Empty)
                return new List<TMailTask>();

            using (Filter filter = new Filter(account.Connection))
            {
                filter.Terms.Add(new MailTerm(ProcessMailTaskFields.ProcessActionGuid, ComparisonOperator.Equal, processActionGuid));
                if (onlyExecutingTasks)
                    filter.Terms.Add(new MailTerm(MailTaskFields.Status, ComparisonOperator.IsOneOf, ExecutingStatuses));

                TaskLoadSettings settings = new TaskLoadSettings() { Filter = filter, Storage = storage };
                return account.GetTasks(settings)
                    .OfType<TMailTask>()
                    .ToList();
            }
        }

        /// <summary>
        /// Метод возвращает задания процессного действия
        /// </summary>
        /// <param name="onlyExecutingTasks">Искать только среди заданий, которые отправлены/приняты</param>
        public static List<ProcessMailTask> GetProcessActionTasks(this DOCsAccount account, Guid processActionGuid, bool onlyExecutingTasks = false, ReferencesStorage? storage = null)
        {
            return GetProcessActionTasks<ProcessMailTask>(account, processActionGuid, onlyExecutingTasks, storage);
        }

        /// <summary>
        /// Nothing is cancelled here: the guid is only handed to the shared queue, which cancels
        /// later through CancelMailTasksQueue.CancelTasks. Guid.Empty is silently ignored.
        /// </summary>
        internal static void CancelProcessActionTasksAsync(this DOCsAccount account, Guid processActionGuid)
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            if (processActionGuid == Guid.Empty)
                return;

            _cancelQueue.AddAction(account, processActionGuid);
        }

        internal static void CancelProcessActionTasksAsync(this DOCsAccount account, IEnumerable<Guid> processActionGuids)
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            if (processActionGuids == null)
                throw new ArgumentException("processActionGuids");

            // Empty guids are dropped rather than rejected, and the rest is copied to an array.
            // For example, {a, Guid.Empty, b} becomes {a, b}, and {Guid.Empty} becomes empty and
            // returns without enqueuing.
            if (processActionGuids.Any(g => g == Guid.Empty))
                processActionGuids = processActionGuids.Where(g => g != Guid.Empty).ToArray();

            if (!processActionGuids.Any())
                return;

            _cancelQueue.AddAction(account, processActionGuids);
        }

        /// <summary>
        /// Statuses treated as still being executed; this is the IsOneOf value wherever a lookup is
        /// limited to live tasks.
        /// </summary>
        public static readonly MailTaskStatus[] ExecutingStatuses = new[] { MailTaskStatus.New, MailTaskStatus.InProgress, MailTaskStatus.Suspended };

        /// <summary>
        /// One static queue shared by every account and by both CancelProcessActionTasksAsync
        /// overloads.
        /// </summary>
        private static readonly CancelMailTasksQueue _cancelQueue = new CancelMailTasksQueue();

        private sealed class CancelMailTasksQueue : CancelTasksQueue<DOCsAccount>
        {

            /// <summary>
            /// The defaults pass a delay of 10 and a packet size of 100 to CancelTasksQueue; the
            /// _cancelQueue field is created with these defaults.
            /// </summary>
            public CancelMailTasksQueue(int delay = 10, int packetSize = 100) 
                : base(delay, packetSize)
            {
            }

            /// <summary>
            /// Receives a packet of queued process action guids for one account. The tasks of all
            /// those actions are cancelled in a single CancelTasks call, and the filter has no
            /// status term.
            /// </summary>
            protected override void CancelTasks(DOCsAccount account, IReadOnlyList<Guid> guidsPacket)
            {
                using (Filter filter = new Filter(account.Connection))
                {
                    filter.Terms.Add(new MailTerm(ProcessMailTaskFields.ProcessActionGuid, ComparisonOperator.IsOneOf, guidsPacket));

                    account.CancelTasks(filter);
                }
            }
        }
    }
}
