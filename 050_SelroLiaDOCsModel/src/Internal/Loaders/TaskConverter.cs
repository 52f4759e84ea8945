/*
 * Turns batches of task data from the mail server into model tasks. For each batch it first
 * gathers the user ids named by the enabled load flags and looks them up in one call, then creates
 * each task. A task becomes a subclass named by the data's extended type when that name resolves
 * to a suitable type. Resolved types are cached per converter, and the load settings decide which
 * references each new task loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class TaskConverter : LoaderConverter<List<SelroLia.DOCs.Data.Mail.MailTask>, SelroLia.DOCs.Model.Mail.MailTask>
    {
        private readonly DOCsAccount _account;
        /// <summary>
        /// Cache from an extended type name to its resolved type. It holds null for names that
        /// failed to resolve or validate, so reflection runs only once per name.
        /// </summary>
        private readonly Dictionary<string, Type> _types = new();

        public TaskConverter(DOCsAccount account, TaskLoadSettings settings = null, CancellationToken token = default)
            : base(token)
        {
            _account = account;

            Settings = settings;
        }

        internal TaskLoadSettings Settings { get; }

        protected override List<SelroLia.DOCs.Model.Mail.MailTask> Convert(List<SelroLia.DOCs.Data.Mail.MailTask> part)
        {
            List<SelroLia.DOCs.Model.Mail.MailTask> res = new(part.Count);

            PreloadUsers(part);

            foreach (SelroLia.DOCs.Data.Mail.MailTask taskData in part)
            {
                // An exception while creating a task drops just that task, and a null result from
                // an unusable extended type is also left out, so the result can be shorter than
                // the part.
                try
                {
                    SelroLia.DOCs.Model.Mail.MailTask task = this.CreateTask(taskData);
                    if (task != null)
                        res.Add(task);
                }
                catch (Exception)
                {
                    // Если сущность не создалась, то скорее всего тип неверный - пропускаем эту задачу
                }
            }

            return res;
        }

        private void PreloadUsers(List<SelroLia.DOCs.Data.Mail.MailTask> data)
        {
            // A hash set collapses ids repeated across tasks and flags, so each user id is passed
            // to Find once.
            HashSet<int> ids = new();

            if (Settings.LoadFromUser)
                ids.AddRange(data.Select(x => x.SenderId));

            if (Settings.LoadControllerUser)
                ids.AddRange(data.Select(x => x.ControllerId));

            if (Settings.LoadOnBehalfUser)
                ids.AddRange(data.Select(x => x.OnBehalfId));

            if (Settings.LoadToUsers)
                ids.AddRange(data.Where(x => !x.To.IsNullOrEmpty()).SelectMany(x => x.To.Select(u => u.UserId)));

            // When no flag is enabled or the batch yields no ids, no user lookup is made.
            if (ids.Count == 0)
                return;

            _account.Connection.References.Users.Find(ids);
        }

        public SelroLia.DOCs.Model.Mail.MailTask CreateTask(SelroLia.DOCs.Data.Mail.MailTask taskData)
        {
            SelroLia.DOCs.Model.Mail.MailTask task = null;
            if (!string.IsNullOrEmpty(taskData.ExtendedType))
            {
                Type taskType;
                // The lock guards the shared cache, and the lookup and the insert happen together
                // so each name is added only once.
                lock (((ICollection)_types).SyncRoot)
                {
                    if (!_types.TryGetValue(taskData.ExtendedType, out taskType))
                    {
                        taskType = Type.GetType(taskData.ExtendedType, false);
                        if (taskType != null)
                        {
                            // A type is kept only if it derives from MailTask and has a
                            // constructor taking (DOCsAccount, object), which
                            // Activator.CreateInstance below calls with the account and the task
                            // data.
                            if (!typeof(SelroLia.DOCs.Model.Mail.MailTask).IsAssignableFrom(taskType) || taskType.GetConstructor(new[] { typeof(DOCsAccount), typeof(object) }) == null)
                                taskType = null;
                        }

                        _types.Add(taskData.ExtendedType, taskType);
                    }
                }

                if (taskType != null)
                    task = (SelroLia.DOCs.Model.Mail.MailTask)Activator.CreateInstance(taskType, _account, taskData);
            }
            else
                task = new SelroLia.DOCs.Model.Mail.MailTask(_account, taskData);

            // Without settings, as in the single-task getters of TaskLoader, the task comes back
            // with no storage set and no references loaded.
            if (task != null && this.Settings != null)
            {
                // Есть настройки
                if (this.Settings.Storage != null)
                {
                    task.SetReferencesStorage(Settings.Storage);
                }

                if (this.Settings.LoadControllerUser)
                    task.LoadController();
                if (this.Settings.LoadFromUser)
                    task.LoadFrom();
                if (this.Settings.LoadOnBehalfUser)
                    task.LoadOnBehalf();
                if (this.Settings.LoadToUsers)
                    task.LoadToUsers();
            }

            return task;
        }
    }
}
