/*
 * Duplex mail service client together with the callback object that receives the server's pushes.
 * MailServerClient forwards every call unchanged to its channel. The callback routes notices about
 * new messages, new tasks, unread task counts and reminders into the Mail object of the
 * ServerConnection it was built with. It hands the paged parts of message and task lists to
 * LoaderConverter, keyed by the Guid carried in each part and by the part's index.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal.Loaders;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    /// <summary>
    /// Multiple concurrency lets the server's callbacks run on several threads at once, and with no
    /// synchronization context they are not marshalled to a UI thread, so the Mail handlers they
    /// reach can be invoked on worker threads; the object graph limit is lifted for large parts.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, MaxItemsInObjectGraph = Int32.MaxValue)]
    internal class MailServerCallback : IMailServerCallback
    {
        /// <summary>
        /// Not checked for null; the notification handlers dereference it, while the part handlers
        /// never touch it.
        /// </summary>
        private ServerConnection _connection;

        public MailServerCallback(ServerConnection connection)
        {
            _connection = connection;
        }

        public void ReceiveMessagesPart(Int32 index, MessageCollectionResult part)
        {
            // Each part is passed on with its index and the Guid it carries, so parts of one
            // request can be matched no matter which thread delivers them.
            LoaderConverter<List<MailMessage>>.Process(part.RequestGuid, index, part.Objects, true);
        }

        public void OnNewMessage(MailMessage messageData)
        {
            // Raised on the callback thread, so subscribers to the Mail event run there too.
            _connection.Mail.RaiseMessageReceived(messageData);
        }

        public void ReceiveTasksPart(Int32 index, TaskCollectionResult part)
        {
            // Task parts go to a separate LoaderConverter instantiation, typed on List<MailTask>.
            LoaderConverter<List<MailTask>>.Process(part.RequestGuid, index, part.Objects, true);
        }

        public void OnNewTask(MailTask taskData)
        {
            _connection.Mail.RaiseTaskReceived(taskData);
        }

        public void OnUnreadTaskCountChanged(Int32 accountId)
        {
            // Only the account id arrives; the new count itself is not part of the notification.
            _connection.Mail.RaiseUnreadTaskCountChanged(accountId);
        }

        public void OnReminderChanged(Int32 reminderId)
        {
            // Reminder changes go to the ReminderManager instead of raising an event on Mail.
            _connection.Mail.ReminderManager.OnReminderChanged(reminderId);
        }
    }

    /// <summary>
    /// Needs a callback InstanceContext because the contract is duplex; the server's pushes arrive
    /// on that context while calls go out through Channel.
    /// </summary>
    internal class MailServerClient : DuplexClientBase<IMailServer>, IMailServer
    {
        /// <summary>
        /// The callback context is passed in, so the same context can also be held by its creator.
        /// </summary>
        public MailServerClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        /// <summary>
        /// A full round trip to the server; a dead channel surfaces as an exception rather than a
        /// false result.
        /// </summary>
        public bool IsAlive()
        {
            return Channel.IsAlive();
        }

        [OperationContract]
        public RequestResult AddCategory(Int32 category, List<Int32> userItemId, MailItemType itemType)
        {
            return Channel.AddCategory(category, userItemId, itemType);
        }

        [OperationContract]
        public RequestResult RemoveCategory(Int32 category, List<Int32> userItemId, MailItemType itemType)
        {
            return Channel.RemoveCategory(category, userItemId, itemType);
        }

        [OperationContract]
        public RequestResult ClearCategories(List<Int32> userItemId, MailItemType itemType)
        {
            return Channel.ClearCategories(userItemId, itemType);
        }

        [OperationContract]
        public BooleanRequestResult SaveCategories(List<MailCategory> categories)
        {
            return Channel.SaveCategories(categories);
        }

        [OperationContract]
        public MailCategoryCollectionRequestResult GetCategories()
        {
            return Channel.GetCategories();
        }

        /// <summary>
        /// Takes the same ConnectionParameters data type that Connection's abstract handshake
        /// receives, and returns the ConnectionResult type that Connection stores after a
        /// handshake.
        /// </summary>
        [OperationContract]
        public ConnectionResult ConnectMailServer(SelroLia.DOCs.Data.ConnectionParameters parameters)
        {
            return Channel.ConnectMailServer(parameters);
        }

        [OperationContract]
        public BooleanRequestResult SaveAccess(List<MailAccessInfo> access)
        {
            return Channel.SaveAccess(access);
        }

        [OperationContract]
        public MailAccessInfoCollectionRequestResult GetAccess(Int32? accountId, Int32? ownerId, MailAccessType accessType)
        {
            return Channel.GetAccess(accountId, ownerId, accessType);
        }

        [OperationContract]
        public BooleanRequestResult SaveRules(List<MailRule> rules)
        {
            return Channel.SaveRules(rules);
        }

        [OperationContract]
        public MailRuleCollectionResult GetRules(Int32? accountId, Int32? userId)
        {
            return Channel.GetRules(accountId, userId);
        }

        public MailAccountCollectionResult GetAccounts()
        {
            return Channel.GetAccounts();
        }

        public MailAccountCollectionResult GetAccountTemplates()
        {
            return Channel.GetAccountTemplates();
        }

        public MailAccountCollectionResult GetDependentAccounts(Int32 accountId)
        {
            return Channel.GetDependentAccounts(accountId);
        }

        public GuidKeyRequestResult SaveAccount(Account account)
        {
            return Channel.SaveAccount(account);
        }

        /// <summary>
        /// The unread uids are sent as a list, so the call cost grows with the number of uids in
        /// the folder.
        /// </summary>
        public MessageCountRequestResult SyncMessagesReadState(int folderId, List<int> unreadUids, int userId)
        {
            return Channel.SyncMessagesReadState(folderId, unreadUids, userId);
        }

        public DeleteUnusedMessagesResult DeleteUnusedMessages(int accountId, List<int> actualUids)
        {
            return Channel.DeleteUnusedMessages(accountId, actualUids);
        }

        /// <summary>
        /// This overload takes pairs of ids and returns a BooleanRequestResult; the overload taking
        /// a plain id list returns an Int32RequestResult, so the argument type decides which one
        /// the compiler picks.
        /// </summary>
        public BooleanRequestResult MoveMessages(List<Tuple<int, int>> userMessageIds, int folderId, int userId)
        {
            return Channel.MoveMessages(userMessageIds, folderId, userId);
        }

        /// <summary>
        /// The three-argument form adds the incoming flag; the two-argument form below takes an
        /// owner id instead.
        /// </summary>
        public MessageSaveRequestResult SaveMessage(MailMessage message, int userId, bool incoming)
        {
            return Channel.SaveMessage(message, userId, incoming);
        }

        public BooleanRequestResult DeleteAccount(GuidKey accountKey)
        {
            return Channel.DeleteAccount(accountKey);
        }

        public MailFolderUidsResult GetFolderMinMaxUids(Int32 folderId, Int32 userId)
        {
            return Channel.GetFolderMinMaxUids(folderId, userId);
        }

        public MailFolderCollectionResult GetFolders(Int32 accountId, Int32 userId, List<MailItemType> folderTypes)
        {
            return Channel.GetFolders(accountId, userId, folderTypes);
        }

        public GuidKeyRequestResult SaveFolder(MailFolder folder, Int32 userId)
        {
            return Channel.SaveFolder(folder, userId);
        }

        public BooleanRequestResult MoveFolder(Int32 folderId, Int32 newParentId)
        {
            return Channel.MoveFolder(folderId, newParentId);
        }

        public BooleanRequestResult DeleteFolder(Int32 folderId, Int32 userId)
        {
            return Channel.DeleteFolder(folderId, userId);
        }

        public MessageRequestResult GetAttachedMessage(Int32 messageId, Boolean readBody)
        {
            return Channel.GetAttachedMessage(messageId, readBody);
        }
        
        /// <summary>
        /// The Guid goes to the server with the request and comes back on every part the callback
        /// receives, which is how those parts are matched to this call.
        /// </summary>
        public MessagesRequestResult GetMessages(Guid requestGuid, MessageReaderSettings settings)
        {
            return Channel.GetMessages(requestGuid, settings);
        }

        public MessageRequestResult GetMessage(Int32 messageId, Int32 folderId, Int32 userId, Boolean readBody)
        {
            return Channel.GetMessage(messageId, folderId, userId, readBody);
        }

        public AttachmentCollectionResult GetAttachments(Int32 itemId, Int32 userId, MailItemType type)
        {
            return Channel.GetAttachments(itemId, userId, type);
        }

        public StringRequestResult GetBody(Int32 itemId, MailItemType type)
        {
            return Channel.GetBody(itemId, type);
        }

        public MessageSaveRequestResult SaveMessage(MailMessage message, Int32 ownerId)
        {
            return Channel.SaveMessage(message, ownerId);
        }

        public Int32RequestResult MoveMessages(List<Int32> userMessageIds, Int32 folderId, Int32 userId)
        {
            return Channel.MoveMessages(userMessageIds, folderId, userId);
        }

        public BooleanRequestResult DeleteMessages(List<Int32> userMessageIds, Int32 userId)
        {
            return Channel.DeleteMessages(userMessageIds, userId);
        }

        /// <summary>
        /// The read date is nullable and comes before the owner id here, whereas SetTaskReadDate
        /// takes the owner id first.
        /// </summary>
        public Int32RequestResult SetMessageReadDate(List<Int32> userMessageIds, DateTime? readDate, Int32 ownerId)
        {
            return Channel.SetMessageReadDate(userMessageIds, readDate, ownerId);
        }

        /// <summary>
        /// Task lists follow the same pattern as messages: parts come back through ReceiveTasksPart
        /// carrying this Guid.
        /// </summary>
        public TasksRequestResult GetTasks(Guid requestGuid, TaskReaderSettings settings)
        {
            return Channel.GetTasks(requestGuid, settings);
        }

        public TaskRequestResult GetTask(Int32 taskId, Boolean readBody, Int32 ownerId)
        {
            return Channel.GetTask(taskId, readBody, ownerId);
        }

        public Int32RequestResult SetTaskReadDate(List<Int32> taskUserIds, Int32 ownerId, DateTime? readDate)
        {
            return Channel.SetTaskReadDate(taskUserIds, ownerId, readDate);
        }

        public TaskSaveRequestResult SaveTask(MailTask task, Int32 ownerId)
        {
            return Channel.SaveTask(task, ownerId);
        }

        public BooleanRequestResult DeleteTasks(List<Int32> taskUserIds, Int32 ownerId)
        {
            return Channel.DeleteTasks(taskUserIds, ownerId);
        }

        public TaskExecutorCollectionResult GetTaskExecutors(Int32 taskId, Int32 ownerId)
        {
            return Channel.GetTaskExecutors(taskId, ownerId);
        }

        public Int32RequestResult GetUnreadTaskCount(Int32 userId)
        {
            return Channel.GetUnreadTaskCount(userId);
        }

        /// <summary>
        /// Each status change takes an optional notification message and returns a
        /// ChangeTaskStatusRequestResult.
        /// </summary>
        public ChangeTaskStatusRequestResult AcceptTask(Int32 taskUserId, Int32 ownerId, DateTime acceptDate, Boolean cancelOther, MailMessage notification)
        {
            return Channel.AcceptTask(taskUserId, ownerId, acceptDate, cancelOther, notification);
        }

        public ChangeTaskStatusRequestResult RejectTask(Int32 taskUserId, Int32 ownerId, String comment, MailMessage notification)
        {
            return Channel.RejectTask(taskUserId, ownerId, comment, notification);
        }

        public ChangeTaskStatusRequestResult CompleteTask(Int32 taskUserId, Int32 ownerId, String comment, DateTime completeDate, String extendedData, MailMessage notification)
        {
            return Channel.CompleteTask(taskUserId, ownerId, comment, completeDate, extendedData, notification);
        }

        public ChangeTaskStatusRequestResult CancelTask(Int32 taskUserId, Int32 ownerId, String comment, MailMessage notification)
        {
            return Channel.CancelTask(taskUserId, ownerId, comment, notification);
        }

        public ChangeTaskStatusRequestResult SuspendTask(Int32 taskUserId, Int32 ownerId, MailMessage notification)
        {
            return Channel.SuspendTask(taskUserId, ownerId, notification);
        }

        public ChangeTaskStatusRequestResult RestoreTask(Int32 taskUserId, Int32 ownerId, MailMessage notification)
        {
            return Channel.RestoreTask(taskUserId, ownerId, notification);
        }

        public ChangeTaskStatusRequestResult UpdateTaskPercentComplete(Int32 taskUserId, Int32 ownerId, Int32 percentComplete, MailMessage notification)
        {
            return Channel.UpdateTaskPercentComplete(taskUserId, ownerId, percentComplete, notification);
        }

        public TaskRequestResult GetAttachedTask(Int32 taskId, Boolean readBody)
        {
            return Channel.GetAttachedTask(taskId, readBody);
        }

        /// <summary>
        /// The reminder calls return plain values instead of RequestResult wrappers, so a server
        /// failure reaches the caller only as an exception.
        /// </summary>
        public Int32 SaveReminder(ReminderData data)
        {
            return Channel.SaveReminder(data);
        }

        public Boolean DeleteReminder(Int32 id)
        {
            return Channel.DeleteReminder(id);
        }

        public List<ReminderData> GetReminders()
        {
            return Channel.GetReminders();
        }

        public ReferenceObjectReminderData GetReminderForReferenceObject(Int32 referenceID, Int32 objectID)
        {
            return Channel.GetReminderForReferenceObject(referenceID, objectID);
        }

        public MailItemReminderData GetReminderForMailItem(Int32 mailID)
        {
            return Channel.GetReminderForMailItem(mailID);
        }

        /// <summary>
        /// Takes the same TaskReaderSettings as GetTasks and returns nothing.
        /// </summary>
        public void CancelTasks(TaskReaderSettings settings)
        {
            Channel.CancelTasks(settings);
        }
    }
}
