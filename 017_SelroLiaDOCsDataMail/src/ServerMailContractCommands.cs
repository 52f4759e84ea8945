/*
 * Declares the WCF contracts for the mail service. IMailServer is a session-bound duplex contract
 * covering categories, access, accounts, messages, rules, folders, tasks and reminders.
 * IMailFileServer handles streamed file transfer separately, and IMailServerCallback carries the
 * one-way calls the server uses to push data back. Most operations wrap their outcome in result
 * types, while ConnectMailServer and the reminder operations return plain values and declare
 * InternalErrorData faults. IMailServer requires a session and names a callback contract, so it
 * needs a duplex, session-capable binding.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.ServiceModel;
#region
using SelroLia.DOCs.Common;
#endregion

namespace SelroLia.DOCs.Data.Mail
{
    #region ServiceContract

    /// <summary>
    /// SessionMode.Required with a CallbackContract makes every call run inside a channel session,
    /// through which the server can invoke IMailServerCallback methods on the client.
    /// </summary>
    [ServiceContract(Namespace = "http://SelroLiaDOCsServer", CallbackContract = typeof(IMailServerCallback), SessionMode = SessionMode.Required)]
    public interface IMailServer
    {
        #region Access

        [OperationContract]
        bool IsAlive();

        [OperationContract]
        RequestResult AddCategory(int category, List<int> userItemId, MailItemType itemType);

        [OperationContract]
        RequestResult RemoveCategory(int category, List<int> userItemId, MailItemType itemType);

        [OperationContract]
        RequestResult ClearCategories(List<int> userItemId, MailItemType itemType);

        [OperationContract]
        BooleanRequestResult SaveCategories(List<MailCategory> categories);

        [OperationContract]
        MailCategoryCollectionRequestResult GetCategories();

        /// <summary>
        /// Because InternalErrorData is declared as a fault, it reaches the client as
        /// FaultException&lt;InternalErrorData&gt; rather than as an untyped fault.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ConnectionResult ConnectMailServer(ConnectionParameters parameters);

        [OperationContract]
        MailAccessInfoCollectionRequestResult GetAccess(int? accountId, int? ownerId, MailAccessType accessType);

        [OperationContract]
        BooleanRequestResult SaveAccess(List<MailAccessInfo> access);
        #endregion

        #region Accounts

        [OperationContract]
        MailAccountCollectionResult GetAccounts();

        [OperationContract]
        MailAccountCollectionResult GetAccountTemplates();

        [OperationContract]
        MailAccountCollectionResult GetDependentAccounts(int accountId);

        [OperationContract]
        BooleanRequestResult DeleteAccount(GuidKey accountKey);

        [OperationContract]
        GuidKeyRequestResult SaveAccount(Account account);

        #endregion

        #region Mail

        /// <summary>
        /// SaveMessage is overloaded below, and WCF requires unique operation names within a
        /// contract. This overload is exposed on the wire as SaveReceivedMessage, while the other
        /// keeps the name SaveMessage.
        /// </summary>
        [OperationContract(Name = "SaveReceivedMessage")]
        MessageSaveRequestResult SaveMessage(MailMessage message, int userId, bool incoming);

        /// <summary>
        /// This overload is renamed so it does not clash with the List&lt;int&gt; MoveMessages
        /// overload. It takes pairs of ints and returns a boolean result instead of an Int32
        /// result.
        /// </summary>
        [OperationContract(Name = "MoveMessagesToSentFolder")]
        BooleanRequestResult MoveMessages(List<Tuple<int, int>> userMessageIds, int folderId, int userId);

        [OperationContract]
        MessageCountRequestResult SyncMessagesReadState(int folderId, List<int> unreadUids, int userId);

        [OperationContract]
        DeleteUnusedMessagesResult DeleteUnusedMessages(int folderId, List<int> actualUids);

        [OperationContract]
        MailFolderUidsResult GetFolderMinMaxUids(int folderId, int userId);

        #endregion

        #region Rules

        [OperationContract]
        MailRuleCollectionResult GetRules(int? accountId, int? userId);

        [OperationContract]
        BooleanRequestResult SaveRules(List<MailRule> rules);

        #endregion

        #region Mail Folders

        [OperationContract]
        MailFolderCollectionResult GetFolders(int accountId, int userId, List<MailItemType> folderTypes);

        [OperationContract]
        GuidKeyRequestResult SaveFolder(MailFolder folder, int userId);

        [OperationContract]
        BooleanRequestResult MoveFolder(int folderId, int newParentId);

        [OperationContract]
        BooleanRequestResult DeleteFolder(int folderId, int userId);


        #endregion

        #region Mail Items

        [OperationContract]
        MessageRequestResult GetAttachedMessage(int messageId, bool readBody);

        [OperationContract]
        MessagesRequestResult GetMessages(Guid requestGuid, MessageReaderSettings settings);

        [OperationContract]
        MessageRequestResult GetMessage(int messageId, int folderId, int userId, bool readBody);

        [OperationContract]
        AttachmentCollectionResult GetAttachments(int itemId, int userId, MailItemType type);

        [OperationContract]
        StringRequestResult GetBody(int itemId, MailItemType type);

        [OperationContract]
        MessageSaveRequestResult SaveMessage(MailMessage message, int ownerId);

        [OperationContract]
        Int32RequestResult MoveMessages(List<int> userMessageIds, int folderId, int userId);

        [OperationContract]
        BooleanRequestResult DeleteMessages(List<int> userMessageIds, int userId);

        [OperationContract]
        Int32RequestResult SetMessageReadDate(List<int> userMessageIds, DateTime? readDate, int ownerId);

        [OperationContract]
        TasksRequestResult GetTasks(Guid requestGuid, TaskReaderSettings settings);

        [OperationContract]
        TaskRequestResult GetTask(int taskId, bool readBody, int ownerId);

        /// <summary>
        /// Unlike SetMessageReadDate, ownerId comes before readDate here, so callers must follow
        /// each signature's own order. The nullable readDate lets a caller send no date.
        /// </summary>
        [OperationContract]
        Int32RequestResult SetTaskReadDate(List<int> taskUserIds, int ownerId, DateTime? readDate);

        [OperationContract]
        TaskSaveRequestResult SaveTask(MailTask task, int ownerId);

        [OperationContract]
        BooleanRequestResult DeleteTasks(List<int> taskUserIds, int ownerId);

        [OperationContract]
        TaskExecutorCollectionResult GetTaskExecutors(int taskId, int ownerId);

        [OperationContract]
        Int32RequestResult GetUnreadTaskCount(int userId);

        [OperationContract]
        TaskRequestResult GetAttachedTask(int taskId, bool readBody);

        /// <summary>
        /// Each status-change operation from here down takes the task user id, the owner, and a
        /// MailMessage notification, and returns a ChangeTaskStatusRequestResult.
        /// </summary>
        [OperationContract]
        ChangeTaskStatusRequestResult AcceptTask(int taskUserId, int ownerId, DateTime acceptDate, bool cancelOther, MailMessage notification);

        [OperationContract]
        ChangeTaskStatusRequestResult RejectTask(int taskUserId, int ownerId, string comment, MailMessage notification);

        [OperationContract]
        ChangeTaskStatusRequestResult CompleteTask(int taskUserId, int ownerId, string comment, DateTime completeDate, string extendedData, MailMessage notification);

        [OperationContract]
        ChangeTaskStatusRequestResult CancelTask(int taskUserId, int ownerId, string comment, MailMessage notification);

        [OperationContract]
        ChangeTaskStatusRequestResult SuspendTask(int taskUserId, int ownerId, MailMessage notification);
        
        [OperationContract]
        ChangeTaskStatusRequestResult RestoreTask(int taskUserId, int ownerId, MailMessage notification);

        [OperationContract]
        ChangeTaskStatusRequestResult UpdateTaskPercentComplete(int taskUserId, int ownerId, int percentComplete, MailMessage notification);

        #endregion

        #region Reminders

        /// <summary>
        /// Reminder operations return plain values instead of result wrappers, so errors are
        /// reported through the declared InternalErrorData fault.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        int SaveReminder(ReminderData data);
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        bool DeleteReminder(int id);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        List<ReminderData> GetReminders();

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        ReferenceObjectReminderData GetReminderForReferenceObject(int referenceGuid, int objectID);

        [OperationContract, FaultContract(typeof(InternalErrorData))]
        MailItemReminderData GetReminderForMailItem(int mailID);

        /// <summary>
        /// CancelTasks returns void but is not one-way, so the client still waits for it to
        /// complete and can receive the fault.
        /// </summary>
        [OperationContract, FaultContract(typeof(InternalErrorData))]
        void CancelTasks(TaskReaderSettings settings);

        #endregion
    }
    /// <summary>
    /// Kept apart from IMailServer with no callback and SessionMode.Allowed, so it can be hosted on
    /// a binding without sessions, as streamed transfers commonly need.
    /// </summary>
    [ServiceContract(Namespace = "http://SelroLiaDOCsServer", SessionMode = SessionMode.Allowed)]
    public interface IMailFileServer
    {
        /// <summary>
        /// Both operations take and return message contracts, whose headers carry metadata while
        /// the Stream body member holds the file content.
        /// </summary>
        [OperationContract]
        DownloadFileResultMessage DownloadFile(DownloadFileMessage message);
        [OperationContract]
        UploadFileResultMessage UploadFile(FileUploadMessage message);
    }

    /// <summary>
    /// This interface has no ServiceContract attribute of its own. WCF picks it up through
    /// CallbackContract on IMailServer, and the client implements it.
    /// </summary>
    public interface IMailServerCallback
    {
        #region Mail

        /// <summary>
        /// IsOneWay means the server does not wait for the client to handle the call, and such
        /// operations must return void. Each part arrives with an int index.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReceiveMessagesPart(int index, MessageCollectionResult part);

        [OperationContract(IsOneWay = true)]
        void OnNewMessage(MailMessage message);

        #endregion

        #region Task

        [OperationContract(IsOneWay = true)]
        void ReceiveTasksPart(int index, TaskCollectionResult part);

        [OperationContract(IsOneWay = true)]
        void OnNewTask(MailTask task);

        /// <summary>
        /// Only an account id is passed, not the count itself.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnUnreadTaskCountChanged(int accountId);

        [OperationContract(IsOneWay = true)]
        void OnReminderChanged(int reminderId);
        #endregion
    }
    #endregion
}
