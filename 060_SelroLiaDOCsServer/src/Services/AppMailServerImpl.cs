/*
 * Serves the mail RPC contract from one shared service object. It joins a client to a session and
 * lists that session user's mail accounts; every other contract method throws
 * NotSupportedException as soon as it is called. Calls are linked through _sessions, keyed by the
 * transport session id in ServerCallContext: ConnectMailServer writes the entry, and SessionData
 * reads it on each later call. So ConnectMailServer must come first on a transport session.
 * GetAccounts reports gateway failures in its result instead of throwing, while OnError and
 * LogError pass exceptions to Fault.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Mail.Services;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Mail;
using SelroLia.DOCs.Server.Sessions;

using ConnectionParameters = SelroLia.DOCs.Data.ConnectionParameters;
using MailMessage = SelroLia.DOCs.Data.Mail.MailMessage;

namespace SelroLia.DOCs.Server.Services
{
	/// <summary>
	/// The server's AppMail service (017), written from its
	/// callers: the client model's mail connection joins the client's open session
	/// (ConnectMailServer, through the connection manager as the App service does) and reads the
	/// session user's mail accounts (061's AccountsGateway), which its own DOCs account leads.
	/// One instance serves every client (InstanceMode.Single), so each transport session's
	/// session data is kept by its id. The mail store's other calls (messages, tasks, reminders:
	/// 061's gateways for them are another version's, left out) are not served here.
	/// </summary>
	internal sealed class AppMailServerImpl : AppMailServer
	{
		/// <summary>
		/// A concurrent dictionary is used because the single instance handles calls from many
		/// sessions at once. This class only adds or replaces entries. SessionData treats an entry
		/// whose session data is disposed as absent.
		/// </summary>
		private readonly ConcurrentDictionary<string, ClientSessionData> _sessions = new ConcurrentDictionary<string, ClientSessionData>();

		public override async ValueTask<ConnectionResult> ConnectMailServer(ConnectionParameters parameters, ServerCallContext context)
		{
			// A fresh empty subscription list is passed, so the mail connection subscribes to
			// nothing. The remove-on-close flag and the internal session id, which the App service
			// keeps, are discarded here.
			var (result, sessionData, _, _) = await ConnectionManager.ConnectAsync(parameters, context, new List<App.Subscription>(), this).ConfigureAwait(false);
			// The entry is stored only after ConnectAsync completes. If it throws, any earlier
			// entry for this session id stays as it was. A second connect on the same transport
			// session replaces the entry, and later calls use the new session data.
			_sessions[context.SessionId] = sessionData;
			// The connection result is passed back to the client unchanged.
			return result;
		}

		/// <summary>
		/// Everything here runs synchronously, and the result is wrapped in an already-completed
		/// ValueTask.
		/// </summary>
		public override ValueTask<MailAccountCollectionResult> GetAccounts(ServerCallContext context)
		{
			var result = new MailAccountCollectionResult();
			// SessionData is evaluated before the try. A call with no joined session therefore
			// throws the access-denied fault out of this method rather than into result.Error. The
			// using still disposes the method session when the gateway throws.
			using (var session = new MailDatabaseClientMethodSession(SessionData(context), context))
			{
				try
				{
					// The gateway reads through the database of this call's method session.
					// SessionData is looked up a second time here, which runs the same dictionary
					// and IsDisposed check again.
					result.Objects = new AccountsGateway(session.Database, SessionData(context)).GetAccounts();
				}
				catch (Exception ex)
				{
					// On failure Objects is never assigned. The fault built from the method and
					// the exception travels inside the returned result, so the caller must check
					// Error.
					result.Error = RequestResultErrorBuilder.Build(session.Method, ex);
				}
			}
			// Wrapping an existing result in ValueTask completes the call without allocating a
			// Task.
			return new ValueTask<MailAccountCollectionResult>(result);
		}

		/// <summary>
		/// Each unserved method throws synchronously when invoked, before any session lookup. A
		/// caller that never connected still gets NotSupportedException here, not an access-denied
		/// fault.
		/// </summary>
		public override ValueTask<RequestResult> AddCategory(int category, List<int> userItemId, MailItemType itemType, ServerCallContext context) => throw NotServed();
		public override ValueTask<RequestResult> RemoveCategory(int category, List<int> userItemId, MailItemType itemType, ServerCallContext context) => throw NotServed();
		public override ValueTask<RequestResult> ClearCategories(List<int> userItemId, MailItemType itemType, ServerCallContext context) => throw NotServed();
		public override ValueTask<BooleanRequestResult> SaveCategories(List<MailCategory> categories, ServerCallContext context) => throw NotServed();
		public override ValueTask<MailCategoryCollectionRequestResult> GetCategories(ServerCallContext context) => throw NotServed();
		public override ValueTask<MailAccessInfoCollectionRequestResult> GetAccess(int? accountId, int? ownerId, MailAccessType accessType, ServerCallContext context) => throw NotServed();
		public override ValueTask<BooleanRequestResult> SaveAccess(List<MailAccessInfo> access, ServerCallContext context) => throw NotServed();
		public override ValueTask<MailAccountCollectionResult> GetAccountTemplates(ServerCallContext context) => throw NotServed();
		public override ValueTask<MailAccountCollectionResult> GetDependentAccounts(int accountId, ServerCallContext context) => throw NotServed();
		public override ValueTask<BooleanRequestResult> DeleteAccount(GuidKey accountKey, ServerCallContext context) => throw NotServed();
		public override ValueTask<GuidKeyRequestResult> SaveAccount(Account account, ServerCallContext context) => throw NotServed();
		public override ValueTask<MessageSaveRequestResult> SaveReceivedMessage(MailMessage message, int userId, bool incoming, ServerCallContext context) => throw NotServed();
		public override ValueTask<BooleanRequestResult> MoveMessagesToSentFolder(List<Tuple<int, int>> userMessageIds, int folderId, int userId, ServerCallContext context) => throw NotServed();
		public override ValueTask<MessageCountRequestResult> SyncMessagesReadState(int folderId, List<int> unreadUids, int userId, ServerCallContext context) => throw NotServed();
		public override ValueTask<DeleteUnusedMessagesResult> DeleteUnusedMessages(int folderId, List<int> actualUids, ServerCallContext context) => throw NotServed();
		public override ValueTask<MailFolderUidsResult> GetFolderMinMaxUids(int folderId, int userId, ServerCallContext context) => throw NotServed();
		public override ValueTask<MailRuleCollectionResult> GetRules(int? accountId, int? userId, ServerCallContext context) => throw NotServed();
		public override ValueTask<BooleanRequestResult> SaveRules(List<MailRule> rules, ServerCallContext context) => throw NotServed();
		public override ValueTask<MailFolderCollectionResult> GetFolders(int accountId, int userId, List<MailItemType> folderTypes, ServerCallContext context) => throw NotServed();
		public override ValueTask<GuidKeyRequestResult> SaveFolder(MailFolder folder, int userId, ServerCallContext context) => throw NotServed();
		public override ValueTask<BooleanRequestResult> MoveFolder(int folderId, int newParentId, ServerCallContext context) => throw NotServed();
		public override ValueTask<BooleanRequestResult> DeleteFolder(int folderId, int userId, ServerCallContext context) => throw NotServed();
		public override ValueTask<MessageRequestResult> GetAttachedMessage(int messageId, bool readBody, ServerCallContext context) => throw NotServed();
		/// <summary>
		/// For this streaming call nothing is ever written to the response writer before the
		/// exception is thrown.
		/// </summary>
		public override ValueTask GetMessages(MessageReaderSettings settings, ResponseWriter<List<MailMessage>> response, ServerCallContext context) => throw NotServed();
		public override ValueTask<MessageRequestResult> GetMessage(int messageId, int folderId, int userId, bool readBody, ServerCallContext context) => throw NotServed();
		public override ValueTask<AttachmentCollectionResult> GetAttachments(int itemId, int userId, MailItemType type, ServerCallContext context) => throw NotServed();
		public override ValueTask<StringRequestResult> GetBody(int itemId, MailItemType type, ServerCallContext context) => throw NotServed();
		public override ValueTask<MessageSaveRequestResult> SaveMessage(MailMessage message, int ownerId, ServerCallContext context) => throw NotServed();
		public override ValueTask<Int32RequestResult> MoveMessages(List<int> userMessageIds, int folderId, int userId, ServerCallContext context) => throw NotServed();
		public override ValueTask<BooleanRequestResult> DeleteMessages(List<int> userMessageIds, int userId, ServerCallContext context) => throw NotServed();
		public override ValueTask<Int32RequestResult> SetMessageReadDate(List<int> userMessageIds, DateTime? readDate, int ownerId, ServerCallContext context) => throw NotServed();
		/// <summary>
		/// Task reads fail the same way as message reads. Nothing is written to the response
		/// writer.
		/// </summary>
		public override ValueTask GetTasks(TaskReaderSettings settings, ResponseWriter<List<MailTask>> response, ServerCallContext context) => throw NotServed();
		public override ValueTask<TaskRequestResult> GetTask(int taskId, bool readBody, int ownerId, ServerCallContext context) => throw NotServed();
		public override ValueTask<Int32RequestResult> SetTaskReadDate(List<int> taskUserIds, int ownerId, DateTime? readDate, ServerCallContext context) => throw NotServed();
		public override ValueTask<TaskSaveRequestResult> SaveTask(MailTask task, int ownerId, ServerCallContext context) => throw NotServed();
		public override ValueTask<BooleanRequestResult> DeleteTasks(List<int> taskUserIds, int ownerId, ServerCallContext context) => throw NotServed();
		public override ValueTask<TaskExecutorCollectionResult> GetTaskExecutors(int taskId, int ownerId, ServerCallContext context) => throw NotServed();
		public override ValueTask<Int32RequestResult> GetUnreadTaskCount(int userId, ServerCallContext context) => throw NotServed();
		public override ValueTask<TaskRequestResult> GetAttachedTask(int taskId, bool readBody, ServerCallContext context) => throw NotServed();
		public override ValueTask<ChangeTaskStatusRequestResult> AcceptTask(int taskUserId, int ownerId, DateTime acceptDate, bool cancelOther, MailMessage notification, ServerCallContext context) => throw NotServed();
		public override ValueTask<ChangeTaskStatusRequestResult> RejectTask(int taskUserId, int ownerId, string comment, MailMessage notification, ServerCallContext context) => throw NotServed();
		public override ValueTask<ChangeTaskStatusRequestResult> CompleteTask(int taskUserId, int ownerId, string comment, DateTime completeDate, string extendedData, MailMessage notification, ServerCallContext context) => throw NotServed();
		public override ValueTask<ChangeTaskStatusRequestResult> CancelTask(int taskUserId, int ownerId, string comment, MailMessage notification, ServerCallContext context) => throw NotServed();
		public override ValueTask<ChangeTaskStatusRequestResult> SuspendTask(int taskUserId, int ownerId, MailMessage notification, ServerCallContext context) => throw NotServed();
		public override ValueTask<ChangeTaskStatusRequestResult> RestoreTask(int taskUserId, int ownerId, MailMessage notification, ServerCallContext context) => throw NotServed();
		public override ValueTask<ChangeTaskStatusRequestResult> UpdateTaskPercentComplete(int taskUserId, int ownerId, int percentComplete, MailMessage notification, ServerCallContext context) => throw NotServed();
		/// <summary>
		/// The reminder calls return bare values rather than result objects, and they fail like the
		/// rest.
		/// </summary>
		public override ValueTask<int> SaveReminder(ReminderData data, ServerCallContext context) => throw NotServed();
		public override ValueTask<bool> DeleteReminder(int id, ServerCallContext context) => throw NotServed();
		public override ValueTask<List<ReminderData>> GetReminders(ServerCallContext context) => throw NotServed();
		public override ValueTask<ReferenceObjectReminderData> GetReminderForReferenceObject(int referenceGuid, int objectID, ServerCallContext context) => throw NotServed();
		public override ValueTask<MailItemReminderData> GetReminderForMailItem(int mailID, ServerCallContext context) => throw NotServed();
		/// <summary>
		/// CancelTasks is the last unserved member. It takes the same reader settings as GetTasks
		/// and also throws before doing anything.
		/// </summary>
		public override ValueTask CancelTasks(TaskReaderSettings settings, ServerCallContext context) => throw NotServed();

		/// <summary>
		/// Any exception that escapes a call, including NotSupportedException and the access-denied
		/// fault, is turned by Fault into a ServiceDetailException that names the method.
		/// </summary>
		public override ServiceDetailException OnError(Exception e, string methodName) => Fault.Build(methodName, e);

		/// <summary>
		/// Logging is handed to Fault unchanged, so this service logs the same way as the App
		/// service.
		/// </summary>
		public override void LogError(Exception exception) => Fault.LogError(exception);

		/// <summary>
		/// The session the call's transport session joined; a call before ConnectMailServer, or
		/// after its session was closed, is refused.
		/// </summary>
		private ClientSessionData SessionData(ServerCallContext context) =>
			_sessions.TryGetValue(context.SessionId, out var sessionData) && !sessionData.IsDisposed ? sessionData : throw Fault.Build(FaultType.AccessDenied, null);

		/// <summary>
		/// CallerMemberName fills method with the calling member's name, so GetRules produces
		/// "AppMail.GetRules is not served...". The helper only builds the exception. Each caller
		/// throws it, so the stack trace starts in that caller.
		/// </summary>
		private static NotSupportedException NotServed([CallerMemberName] string method = null) =>
			new NotSupportedException($"AppMail.{method} is not served by this server (its mail store is not built)");
	}
}
