/*
 * Loads mail tasks for an account, either as a page through TaskConverter or singly by id. The
 * page loaders build reader settings, read the server's response through the converter and then
 * link each child task to its parent when the parent is in the same page. The single-task getters
 * unwrap the server result and create the task without load settings, so no references are loaded
 * for it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class TaskLoader
    {
        private readonly SelroLia.DOCs.Model.Mail.DOCsAccount _account;

        public TaskLoader(SelroLia.DOCs.Model.Mail.DOCsAccount account)
        {
            _account = account;
        }

        public List<SelroLia.DOCs.Model.Mail.MailTask> Load(SelroLia.DOCs.Model.Mail.TaskLoadSettings settings)
        {
            using TaskConverter converter = new(this._account, settings);
            ModelCallContext callContext = new(ConnectionTimeouts.Load);

            using ResponseReader<List<SelroLia.DOCs.Data.Mail.MailTask>> reader = this._account.Connection.MailServer.GetTasks(CreateSettings(settings), callContext);

            // A zero read count returns a fresh empty list and skips the linking pass.
            if (converter.Read(reader) == 0)
                return new List<SelroLia.DOCs.Model.Mail.MailTask>();

            var tasks = converter.GetObjects();
            var tasksDict = new Dictionary<int, SelroLia.DOCs.Model.Mail.MailTask>(tasks.Count);
            var childTasks = new List<SelroLia.DOCs.Model.Mail.MailTask>();

            // Two passes are needed because a child may come before its parent. If task 12 has
            // ParentItemId 7 and task 7 appears later in the list, a single pass would not have
            // found 7 yet.
            foreach (var task in tasks)
            {
                // A repeated GlobalId overwrites the earlier entry, so children link to the last
                // task with that id.
                tasksDict[task.GlobalId] = task;
                if (task.ParentItemId > 0)
                    childTasks.Add(task);
            }

            foreach (var task in childTasks)
            {
                // A parent outside this page leaves ParentTask as the converter created it.
                if (tasksDict.TryGetValue(task.ParentItemId, out var parent))
                    task.ParentTask = parent;
            }

            return tasks;
        }

        public async ValueTask<List<SelroLia.DOCs.Model.Mail.MailTask>> LoadAsync(SelroLia.DOCs.Model.Mail.TaskLoadSettings settings, CancellationToken token)
        {
            // Cancellation reaches the server call through the call context, while the converter
            // itself is built with the default token.
            using var converter = new TaskConverter(this._account, settings);
            var callContext = new ModelCallContext(ConnectionTimeouts.Load, token);

            using ResponseReader<List<SelroLia.DOCs.Data.Mail.MailTask>> reader = await this._account.Connection.MailServer.GetTasksAsync(CreateSettings(settings), callContext).ConfigureAwait(false);

            if (converter.Read(reader) == 0)
                return new List<SelroLia.DOCs.Model.Mail.MailTask>();

            var tasks = converter.GetObjects();
            var tasksDict = new Dictionary<int, SelroLia.DOCs.Model.Mail.MailTask>(tasks.Count);
            var childTasks = new List<SelroLia.DOCs.Model.Mail.MailTask>();

            foreach (var task in tasks)
            {
                tasksDict[task.GlobalId] = task;
                if (task.ParentItemId > 0)
                    childTasks.Add(task);
            }

            foreach (var task in childTasks)
            {
                if (tasksDict.TryGetValue(task.ParentItemId, out var parent))
                    task.ParentTask = parent;
            }

            return tasks;
        }

        public SelroLia.DOCs.Model.Mail.MailTask GetTask(int taskId, int ownerId)
        {
            // RequestProcessor.Handle unwraps the server response, and a null Value means no task
            // came back, so the method returns null.
            var result = SelroLia.DOCs.Model.Internal.Connection.RequestProcessor.Handle(this._account.Connection.MailServer.GetTask(taskId, true, ownerId));

            if (result.Value != null)
            {
                // The converter has no settings here, so CreateTask only resolves the type and
                // constructs the task.
                using var converter = new TaskConverter(this._account);
                return converter.CreateTask(result.Value);
            }

            return null;
        }

        public async ValueTask<SelroLia.DOCs.Model.Mail.MailTask> GetTaskAsync(int taskId, int ownerId, CancellationToken token)
        {
            var result = SelroLia.DOCs.Model.Internal.Connection.RequestProcessor.Handle(await this._account.Connection.MailServer.GetTaskAsync(taskId, true, ownerId, token).ConfigureAwait(false));

            if (result.Value != null)
            {
                using var converter = new TaskConverter(this._account);
                return converter.CreateTask(result.Value);
            }

            return null;
        }

        private SelroLia.DOCs.Data.Mail.TaskReaderSettings CreateSettings(SelroLia.DOCs.Model.Mail.TaskLoadSettings settings)
        {
            // Unlike the message request, no folder or message-count option is set. Only paging,
            // object key, owner and the optional filter are sent.
            SelroLia.DOCs.Data.Mail.TaskReaderSettings readerSettings = new()
            {
                Offset = settings.Startindex,
                Count = settings.Count,
                Object = settings.ObjectKey,
                UserId = _account.OwnerId,
                Filter = settings.Filter?.ToLoadSettingsFilter(null)
            };

            return readerSettings;
        }
    }
}
