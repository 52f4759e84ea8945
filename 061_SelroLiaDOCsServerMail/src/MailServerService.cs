/*
 * Turns mail messages, tasks and reminders into notification objects and queues them on the thread
 * pool, where NotificationManager.NotifyAll delivers them to watchers keyed by user id. Messages
 * and tasks are copied field by field into new objects before queuing, so each notification
 * carries only the copied fields. For outgoing messages each recipient's folder is picked by
 * running that user's active sort rules, and a per-user parameters row is written before the
 * notification is queued. Initialize must run first: it registers known types, registers and loads
 * MailCache (whose Inbox id GetFolderId reads), sets attachment storage options and deletes unused
 * messages, tasks and attachments. Account ids in notifications are negated user ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Mail;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.Server.Mail.Cache;
using MailFolderFields = SelroLia.DOCs.DatabaseObjects.Fields.MailFolders;
using MailMessageUserParamsFields = SelroLia.DOCs.DatabaseObjects.Fields.MailMessageUserParams;
using RegisterKnownTypes = SelroLia.DOCs.Data.Mail.RegisterKnownTypes;

namespace SelroLia.DOCs.Server.Mail
{
    public static class MailServerService
    {
        /// <summary>
        /// Builds one notification for all given users at once, unlike the send paths, which build
        /// one per access entry; ReadDate is copied here but not in QueueSendMessage.
        /// </summary>
        internal static void QueueReceiveMessage(MailMessage message, List<int> users)
        {
            var receiveInfo = new ReceiveInfo();

            var messageCopy = new MailMessage();
            messageCopy.Key = new GuidKey(message.Key.Id, message.Key.Guid);
            messageCopy.Addresses = new MailAddressCollection();
            messageCopy.Subject = message.Subject;
            messageCopy.SentDate = message.SentDate;
            messageCopy.ReadDate = message.ReadDate;
            messageCopy.AttachmentCount = message.AttachmentCount;
            messageCopy.VisibleAttachmentCount = message.VisibleAttachmentCount;
            messageCopy.FolderId = message.FolderId;
            messageCopy.AccountId = message.AccountId;

            var notificationInfo = new MailNotification(messageCopy);
            receiveInfo.Notification = notificationInfo;
            receiveInfo.UserIds = users;

            // A null or empty address list leaves the copy with no addresses; otherwise the loop
            // stops at the first From address, so the copy holds at most one.
            if (!message.Addresses.IsNullOrEmpty())
            {
                foreach (MailAddress address in message.Addresses)
                {
                    if (address.Type == MessageAddressType.From)
                    {
                        notificationInfo.Message.Addresses.Add(address);
                        break;
                    }
                }
            }


            // Delivery runs on a pool thread, so this returns before any watcher is notified.
            ThreadPool.QueueUserWorkItem(Receive, receiveInfo);
        }


        /// <summary>
        /// Each key of accessUsers is a recipient user and its list holds further users who get the
        /// same notification. Example: {5: [7, 5, 9]} queues one work item for users 5, 7 and 9
        /// with AccountId -5.
        /// </summary>
        internal static void QueueSendMessage(MailMessage message, Dictionary<int, List<int>> accessUsers, DatabaseGateway database)
        {
            foreach (var accessUser in accessUsers)
            {
                var sendInfo = new SendInfo();

                var userId = accessUser.Key;

                // Folder selection and the database insert run on the calling thread, before the
                // notification is queued.
                var folderId = GetFolderId(message, database, userId);

                AddMessageUserParameters(database, userId, message.Key.Id, folderId);
                var messageCopy = new MailMessage();
                messageCopy.Key = new GuidKey(message.Key.Id, message.Key.Guid);
                messageCopy.Addresses = new MailAddressCollection();
                messageCopy.Subject = message.Subject;
                messageCopy.SentDate = message.SentDate;
                messageCopy.AttachmentCount = message.AttachmentCount;
                messageCopy.VisibleAttachmentCount = message.VisibleAttachmentCount;
                messageCopy.FolderId = folderId;
                // From gets the first From address, or null when there is none, while Addresses of
                // the copy stays empty.
                messageCopy.From = message.Addresses.FirstOrDefault(a => a.Type == MessageAddressType.From);
                // User 5 becomes account -5; QueueSendTask and QueueReadStatusChanged use the same
                // negation.
                messageCopy.AccountId = -userId;



                var notificationInfo = new MailNotification(messageCopy);
                sendInfo.Notification = notificationInfo;
                sendInfo.UserIds = new List<int> { userId };

                // The primary user stays first and duplicates are skipped, so a user listed under
                // itself is notified once.
                foreach (int secondaryUserId in accessUser.Value)
                {
                    if (!sendInfo.UserIds.Contains(secondaryUserId))
                        sendInfo.UserIds.Add(secondaryUserId);
                }

                ThreadPool.QueueUserWorkItem(Send, sendInfo);
            }
        }


        /// <summary>
        /// The key parameter is the user id. The select set as CheckNotExistsSelect matches rows
        /// with this message, this user and IsSender 0; FolderID is not part of that match.
        /// </summary>
        private static void AddMessageUserParameters(DatabaseGateway database, int key, int messageKey, int folderId)
        {
            InsertQueryBuilder insertQueryBuilder = InsertQueryBuilder.Create(SystemTables.MailMessageUserParams, database);
            insertQueryBuilder.CheckNotExistsSelect = SelectQueryBuilder.Create(SystemTables.MailMessageUserParams, database);
            insertQueryBuilder.CheckNotExistsSelect.AddValueField(1, String.Empty, true)
                .WithTerm(MailMessageUserParamsFields.ItemID, OperationType.Equal, messageKey)
                .WithTerm(MailMessageUserParamsFields.UserID, OperationType.Equal, key)
                .WithTerm(MailMessageUserParamsFields.IsSender, OperationType.Equal, 0);

            insertQueryBuilder.SetFieldValue(MailMessageUserParamsFields.ItemID, messageKey)
                .SetFieldValue(MailMessageUserParamsFields.UserID, key)
                .SetFieldValue(MailMessageUserParamsFields.IsSender, 0)
                .SetFieldValue(MailMessageUserParamsFields.FolderID, folderId);
            insertQueryBuilder.ExecuteNonQuery();
        }


        /// <summary>
        /// Returns the Inbox folder unless an active sort rule matches and names a folder that
        /// exists for this user. Rules are tried in ascending PriorityIndex and, within a rule,
        /// actions in order; the first folder found wins. Example: rule at priority 1 does not
        /// match, rule at priority 3 matches with folders 40 (not found) and 41 (found), so 41 is
        /// returned.
        /// </summary>
        private static int GetFolderId(MailMessage message, DatabaseGateway database, int userId)
        {
            // Reads MailCache, so Initialize must have loaded it.
            int folderId = MailCache.Folders[MailFolders.Inbox];

            var rules = AccountsGateway.GetRules(database, null, userId);
            if (rules == null || rules.Count == 0)
                return folderId;

            foreach (MailRule rule in rules
                .Where(r => r.RuleType == MailRuleType.Sort && r.IsActive)
                .OrderBy(r => r.PriorityIndex))
            {
                if (rule.Actions == null || rule.Actions.Length == 0)
                    continue;

                if (!MatchRule(message, rule))
                    continue;

                foreach (var action in rule.Actions.OfType<SortMailAction>())
                {
                    int checkFolder = action.FolderId;

                    SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(SystemTables.MailFolders, database);
                    selectQueryBuilder.AddField(MailFolderFields.PK);
                    selectQueryBuilder.Where.AddTerm(MailFolderFields.PK, "=", checkFolder);
                    // A folder counts when it belongs to user 0 or to this user.
                    selectQueryBuilder.Where.AddOneOfTerm(MailFolderFields.UserID, new int[] { 0, userId });

                    // Found only when the returned key is positive; otherwise the next action is
                    // tried.
                    if (selectQueryBuilder.ExecuteInt() > 0)
                        return checkFolder;
                }
            }

            return folderId;
        }


        /// <summary>
        /// Each enabled term must pass; a rule with neither term enabled matches every message.
        /// </summary>
        static internal bool MatchRule(MailMessage message, MailRule rule)
        {
            // A null subject is treated as empty. Contains is case-sensitive ordinal, so subject
            // "Invoice 42" passes rule "Invoice" but not rule "invoice".
            var subject = message.Subject ?? String.Empty;

            if (rule.UseSubjectTerm)
            {
                if (!subject.Contains(rule.Subject) || (String.IsNullOrEmpty(subject) && !String.IsNullOrEmpty(rule.Subject)))
                    return false;
            }

            // With UseFromTerm set but no FromAddress, the sender term is skipped.
            if (rule.UseFromTerm && rule.FromAddress != null)
            {
                int userId = rule.FromAddress.UserId;
                string adressName = rule.FromAddress.Name;

                // Needs a From address whose UserId and Name both equal the rule's.
                if (!message.Addresses.Any((a => a.Type == MessageAddressType.From && a.UserId == userId && a.Name == adressName)))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The callbacks given to ServerSideCaches reach MailCache's static IsValid, Clear and
        /// InitializeSystemCache through reflection, and the third passes the callback's source
        /// argument as the only parameter. The cache is then loaded at once, before the storage
        /// options are set and the cleanup calls run.
        /// </summary>
        public static void Initialize(DatabaseGateway database, bool isFilesDataOnDisk, string folderPath)
        {
            new RegisterKnownTypes().Register();

            ServerSideCaches.RegisterStaticCache(typeof(MailCache),
                () => (bool)typeof(MailCache).GetProperty(nameof(MailCache.IsValid), BindingFlags.Public | BindingFlags.Static).GetGetMethod().Invoke(null, null),
                () => typeof(MailCache).GetMethod(nameof(MailCache.Clear), BindingFlags.Public | BindingFlags.Static).Invoke(null, null),
                (source, args) => typeof(MailCache).GetMethod(nameof(MailCache.InitializeSystemCache), BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { source }),
                null,
                null);

            MailCache.InitializeSystemCache(database);

            MailGateway.IsFilesDataOnDisk = isFilesDataOnDisk;
            MailGateway.FilesDataFolder = folderPath;

            MessagesGateway.DeleteUnusedMessages(database);
            TasksGateway.DeleteUnusedTasks(database);
            MailGateway.DeleteUnusedAttachments(database);
        }


        /// <summary>
        /// Same per-user pattern as QueueSendMessage, but no folder is chosen and no database row
        /// is written. The copy keeps SenderId, and its AccountId is the negated key.
        /// </summary>
        internal static void QueueSendTask(MailTask task, Dictionary<int, List<int>> accessUsers)
        {
            foreach (var accessUser in accessUsers)
            {
                var sendInfo = new SendInfo();

                var taskCopy = new MailTask();
                taskCopy.Key = new GuidKey(task.Key.Id, task.Key.Guid);
                taskCopy.SenderId = task.SenderId;
                taskCopy.Subject = task.Subject;
                taskCopy.SentDate = task.SentDate;
                taskCopy.VisibleAttachmentCount = task.VisibleAttachmentCount;
                taskCopy.AttachmentCount = task.AttachmentCount;
                taskCopy.AccountId = -accessUser.Key;

                var notificationInfo = new NewTaskNotification(taskCopy);
                sendInfo.Notification = notificationInfo;
                sendInfo.UserIds = new List<int> { accessUser.Key };

                foreach (int userId in accessUser.Value)
                {
                    if (!sendInfo.UserIds.Contains(userId))
                        sendInfo.UserIds.Add(userId);
                }

                ThreadPool.QueueUserWorkItem(Send, sendInfo);
            }
        }


        /// <summary>
        /// For each key, sends a TaskReadNotification carrying the negated key to that user and its
        /// listed users, duplicates skipped.
        /// </summary>
        internal static void QueueReadStatusChanged(Dictionary<int, List<int>> accessUsers)
        {
            foreach (var accessUser in accessUsers)
            {
                var sendInfo = new SendInfo();

                var notificationInfo = new TaskReadNotification(-accessUser.Key);
                sendInfo.Notification = notificationInfo;
                sendInfo.UserIds = new List<int> { accessUser.Key };

                foreach (int userId in accessUser.Value)
                {
                    if (!sendInfo.UserIds.Contains(userId))
                        sendInfo.UserIds.Add(userId);
                }

                ThreadPool.QueueUserWorkItem(Send, sendInfo);
            }
        }


        /// <summary>
        /// executors maps a task id to its executor user ids. accessUsers maps a user to the users
        /// who also see that user's items. The result maps each recipient to (negated account id →
        /// task ids). Example: executors {100: [5]}, accessUsers {5: [7], 9: [5]} gives user 5 {-5:
        /// [100], -9: [100]} and user 7 {-5: [100]}. If changedByUserId is 5, only user 7 is
        /// notified.
        /// </summary>
        internal static void QueueTaskChanged(Dictionary<int, List<int>> executors, Dictionary<int, List<int>> accessUsers, int changedByUserId)
        {
            Dictionary<int, Dictionary<int, List<int>>> usersToTasks = new Dictionary<int, Dictionary<int, List<int>>>();

            // Adds the task under the recipient's entry for account -realExecutor, creating the
            // inner dictionary and list on first use and skipping a task id already listed.
            void CreateOrAddTaskToExecutor(int executor, int realExecutor, int task)
            {
                if (usersToTasks.TryGetValue(executor, out var value))
                {
                    if (value.TryGetValue(-realExecutor, out var taskIds))
                    {
                        if (!taskIds.Contains(task))
                            taskIds.Add(task);
                    }
                    else
                    {
                        value[-realExecutor] = new List<int> { task };
                    }
                }
                else
                {
                    usersToTasks[executor] = new Dictionary<int, List<int>> { { -realExecutor, new List<int> { task } } };
                }
            }

            // Inverts accessUsers: for {9: [5]} it records that user 5 is reachable from 9, giving
            // {5: [9]}.
            Dictionary<int, List<int>> secondaryAccess = new Dictionary<int, List<int>>();
            foreach (var access in accessUsers)
            {
                foreach (var accessedUserId in access.Value)
                {
                    if (secondaryAccess.TryGetValue(accessedUserId, out var usersList))
                    {
                        if (!usersList.Contains(access.Key))
                            usersList.Add(access.Key);
                    }
                    else
                    {
                        secondaryAccess[accessedUserId] = new List<int> { access.Key };
                    }
                }
            }

            foreach (var executor in executors)
            {
                foreach (var executorId in executor.Value)
                {
                    CreateOrAddTaskToExecutor(executorId, executorId, executor.Key);

                    // The executor also gets the task listed under the accounts of users whose
                    // lists contain the executor.
                    if (secondaryAccess.TryGetValue(executorId, out var secondaryAccessUsers))
                    {
                        foreach (int secondaryUserId in secondaryAccessUsers)
                        {
                            CreateOrAddTaskToExecutor(executorId, secondaryUserId, executor.Key);
                        }
                    }

                    // Users who see the executor's items get the task under the executor's
                    // account.
                    if (accessUsers.TryGetValue(executorId, out var usersToWhichWasDelegated))
                    {
                        foreach (var userId in usersToWhichWasDelegated)
                        {
                            CreateOrAddTaskToExecutor(userId, executorId, executor.Key);
                        }
                    }
                }
            }

            // The user who made the change is not notified; a missing key leaves the map
            // unchanged.
            usersToTasks.Remove(changedByUserId);

            foreach (var usersTasks in usersToTasks)
            {
                var sendInfo = new SendInfo();

                // Each recipient's inner dictionary is handed to its own notification as is.
                var notificationInfo = new TaskChangedNotification(usersTasks.Value);
                sendInfo.Notification = notificationInfo;
                sendInfo.UserIds = new List<int> { usersTasks.Key };

                ThreadPool.QueueUserWorkItem(SendTaskChanged, sendInfo);
            }
        }


        /// <summary>
        /// Reaches only the given user, through ReminderWatchKey rather than MailWatchKey.
        /// </summary>
        internal static void QueueSendRemindersChanged(int userId, int reminderId)
        {
            var sendInfo = new SendInfo();
            var notificationInfo = new ReminderNotification(reminderId);
            sendInfo.Notification = notificationInfo;
            sendInfo.UserIds = new List<int> { userId };
            ThreadPool.QueueUserWorkItem(SendReminderChanged, sendInfo);
        }


        private static void Send(object state)
        {
            var sendinfo = (SendInfo)state;

            // Converts each user id to a MailWatchKey, so delivery goes to that user's mail
            // watchers.
            NotificationManager.NotifyAll(sendinfo.UserIds.Select(userId => new MailWatchKey(userId)).ToArray(), sendinfo.Notification, false);
        }


        private static void SendTaskChanged(object state)
        {
            var sendinfo = (SendInfo)state;

            NotificationManager.NotifyAll(sendinfo.UserIds.Select(userId => new MailWatchKey(userId)).ToArray(), sendinfo.Notification, false);
        }


        private static void SendReminderChanged(object state)
        {
            var sendinfo = (SendInfo)state;

            // Uses ReminderWatchKey, so reminder watchers are addressed instead of mail watchers.
            NotificationManager.NotifyAll(sendinfo.UserIds.Select(userId => new ReminderWatchKey(userId)).ToArray(), sendinfo.Notification, false);
        }


        private static void Receive(object state)
        {
            var receiveInfo = (ReceiveInfo)state;

            NotificationManager.NotifyAll(receiveInfo.UserIds.Select(userId => new MailWatchKey(userId)).ToArray(), receiveInfo.Notification, false);
        }


        /// <summary>
        /// State passed through QueueUserWorkItem; each callback casts it back.
        /// </summary>
        private class SendInfo
        {
            public NotificationInfo Notification;
            public List<int> UserIds;
        }


        private class ReceiveInfo
        {
            public NotificationInfo Notification;
            public List<int> UserIds;
        }
    }
}
