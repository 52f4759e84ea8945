/*
 * Defines the client side of a remote mail service: accounts, folders, messages, categories,
 * access entries, rules, tasks and reminders, plus six events pushed to subscribers. Each
 * operation comes as a pair: an abstract ValueTask method that a subclass implements on top of the
 * RPC ServiceClient base, and a virtual synchronous twin. The twin hands its arguments, in the
 * same order, to the async method through TaskSyncCall.Execute and returns that call's result
 * where there is one. Both members of a pair carry the same AttachedTo name. Events can only be
 * raised through protected Raise methods, so the subclass decides when incoming data reaches
 * subscribers.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Data.Mail.Services
{
	#region Services

	/// <summary>
	/// Abstract, so only a subclass that supplies every Async member can be created. The
	/// synchronous methods are virtual and may be overridden, but by default each one routes
	/// through its async counterpart. A subclass that implements only the async side therefore gets
	/// working synchronous calls as well.
	/// </summary>
	public abstract class AppMailClient : SelroLia.DOCs.RPC.Services.ServiceClient
	{
		/// <summary>
		/// Protected, so only subclasses can construct it. The settings go straight to the
		/// ServiceClient base and nothing else is set up here, so every event starts with no
		/// subscribers.
		/// </summary>
		protected AppMailClient
			(
				SelroLia.DOCs.RPC.Client.ClientSettings settings
			) : base(settings)
		{

		}

		/// <summary>
		/// Async side of the connect pair; the subclass supplies the actual call. context defaults
		/// to null here, as on every operation in this class, so callers may omit it.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("ConnectMailServer")]
		public abstract System.Threading.Tasks.ValueTask<ConnectionResult> ConnectMailServerAsync
			(
				ConnectionParameters parameters,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		/// <summary>
		/// Overriding only this synchronous form does not change ConnectMailServerAsync. Code that
		/// calls the async method directly still bypasses such an override.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("ConnectMailServer")]
		public virtual ConnectionResult ConnectMailServer
			(
				ConnectionParameters parameters,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// Passes the async method as a delegate, followed by parameters and context in
			// signature order. The explicit generic arguments must match the async signature
			// exactly, so changing a parameter type there means editing this list too.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<ConnectionParameters, SelroLia.DOCs.RPC.Client.ClientCallContext, ConnectionResult>(this.ConnectMailServerAsync, parameters, context);
		}

		#region Notify
		/// <summary>
		/// Called by a subclass when a notification arrives. The sender handed to every handler is
		/// this client instance.
		/// </summary>
		protected void RaiseNotify(NotificationData data)
		{
			// The null-conditional call makes raising with no subscribers a no-op. Handlers run
			// one after another on the calling thread. An exception from one handler propagates
			// out of RaiseNotify, and the handlers after it are not called.
			this.Notify?.Invoke(this, data);
		}

		/// <summary>
		/// Outside code can only subscribe and unsubscribe; it cannot raise the event, which is why
		/// the protected RaiseNotify exists.
		/// </summary>
		public event System.EventHandler<NotificationData> Notify;
		#endregion

		#region NewMessage
		/// <summary>
		/// Same pattern as RaiseNotify, for a MailMessage. The message reference is handed over as
		/// is, including null, and every handler receives that same object.
		/// </summary>
		protected void RaiseNewMessage(MailMessage data)
		{
			// The event field is read once by the null-conditional operator. A handler removed on
			// another thread between the check and the call therefore cannot cause a
			// NullReferenceException here.
			this.NewMessage?.Invoke(this, data);
		}

		public event System.EventHandler<MailMessage> NewMessage;
		#endregion

		#region NewTask
		/// <summary>
		/// Same pattern for a MailTask; a handler that changes the task object changes what later
		/// handlers see.
		/// </summary>
		protected void RaiseNewTask(MailTask data)
		{
			this.NewTask?.Invoke(this, data);
		}

		public event System.EventHandler<MailTask> NewTask;
		#endregion

		#region TaskChanged
		/// <summary>
		/// The payload is a dictionary from int keys to lists of ints. The same instance reaches
		/// every handler, so a mutation made by one handler is visible to the handlers after it and
		/// to the caller.
		/// </summary>
		protected void RaiseTaskChanged(Dictionary<int, List<int>> data)
		{
			this.TaskChanged?.Invoke(this, data);
		}

		/// <summary>
		/// Subscribers receive the raw dictionary. Nothing here copies or validates it, so its
		/// contents are whatever the subclass passes to RaiseTaskChanged.
		/// </summary>
		public event System.EventHandler<Dictionary<int, List<int>>> TaskChanged;
		#endregion

		#region UnreadTaskCountChanged
		/// <summary>
		/// The int is passed by value, so each handler sees the number as it was when the event was
		/// raised, even if the subclass's own counter changes later.
		/// </summary>
		protected void RaiseUnreadTaskCountChanged(int data)
		{
			this.UnreadTaskCountChanged?.Invoke(this, data);
		}

		public event System.EventHandler<int> UnreadTaskCountChanged;
		#endregion

		#region ReminderChanged
		/// <summary>
		/// Same by-value pattern as RaiseUnreadTaskCountChanged, used by the subclass for reminder
		/// changes.
		/// </summary>
		protected void RaiseReminderChanged(int data)
		{
			this.ReminderChanged?.Invoke(this, data);
		}

		public event System.EventHandler<int> ReminderChanged;
		#endregion

		/// <summary>
		/// Applies one category value to a list of item ids that all share one MailItemType. Mixed
		/// item types need separate calls. The answer is a RequestResult, not the
		/// BooleanRequestResult that SaveCategories returns.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("AddCategory")]
		public abstract System.Threading.Tasks.ValueTask<RequestResult> AddCategoryAsync
			(
				int category,
				List<int> userItemId,
				MailItemType itemType,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("AddCategory")]
		public virtual RequestResult AddCategory
			(
				int category,
				List<int> userItemId,
				MailItemType itemType,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// Forwards category, userItemId, itemType and context in that order. The list is
			// passed by reference, so the async implementation sees any later changes the caller
			// makes to it before the call finishes.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Collections.Generic.List<System.Int32>, MailItemType, SelroLia.DOCs.RPC.Client.ClientCallContext, RequestResult>(this.AddCategoryAsync, category, userItemId, itemType, context);
		}

		/// <summary>
		/// Has the same parameter shape as AddCategoryAsync, (int, List&lt;int&gt;, MailItemType).
		/// Calling the wrong one of the two still compiles, so the method name alone decides
		/// whether a category is added or removed.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("RemoveCategory")]
		public abstract System.Threading.Tasks.ValueTask<RequestResult> RemoveCategoryAsync
			(
				int category,
				List<int> userItemId,
				MailItemType itemType,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("RemoveCategory")]
		public virtual RequestResult RemoveCategory
			(
				int category,
				List<int> userItemId,
				MailItemType itemType,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Collections.Generic.List<System.Int32>, MailItemType, SelroLia.DOCs.RPC.Client.ClientCallContext, RequestResult>(this.RemoveCategoryAsync, category, userItemId, itemType, context);
		}

		/// <summary>
		/// Takes no category value, only the item ids and their type. Unlike RemoveCategoryAsync,
		/// it is not limited to a single category.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("ClearCategories")]
		public abstract System.Threading.Tasks.ValueTask<RequestResult> ClearCategoriesAsync
			(
				List<int> userItemId,
				MailItemType itemType,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("ClearCategories")]
		public virtual RequestResult ClearCategories
			(
				List<int> userItemId,
				MailItemType itemType,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// The generic list starts at List<int> because this operation has no leading category
			// argument.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Collections.Generic.List<System.Int32>, MailItemType, SelroLia.DOCs.RPC.Client.ClientCallContext, RequestResult>(this.ClearCategoriesAsync, userItemId, itemType, context);
		}

		/// <summary>
		/// Takes whole MailCategory objects rather than ids, and reports a BooleanRequestResult.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveCategories")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> SaveCategoriesAsync
			(
				List<MailCategory> categories,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveCategories")]
		public virtual BooleanRequestResult SaveCategories
			(
				List<MailCategory> categories,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Collections.Generic.List<MailCategory>, SelroLia.DOCs.RPC.Client.ClientCallContext, BooleanRequestResult>(this.SaveCategoriesAsync, categories, context);
		}

		/// <summary>
		/// Takes nothing but the optional context, so the result cannot be filtered from this side.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetCategories")]
		public abstract System.Threading.Tasks.ValueTask<MailCategoryCollectionRequestResult> GetCategoriesAsync
			(
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetCategories")]
		public virtual MailCategoryCollectionRequestResult GetCategories
			(
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// With only a context, Execute is used in its two-type-argument form: the context type
			// and the result type.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<SelroLia.DOCs.RPC.Client.ClientCallContext, MailCategoryCollectionRequestResult>(this.GetCategoriesAsync, context);
		}

		/// <summary>
		/// accountId and ownerId are nullable, so callers may leave either one out. They are
		/// adjacent and of the same type, so swapping them compiles unnoticed.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAccess")]
		public abstract System.Threading.Tasks.ValueTask<MailAccessInfoCollectionRequestResult> GetAccessAsync
			(
				System.Nullable<int> accountId,
				System.Nullable<int> ownerId,
				MailAccessType accessType,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAccess")]
		public virtual MailAccessInfoCollectionRequestResult GetAccess
			(
				System.Nullable<int> accountId,
				System.Nullable<int> ownerId,
				MailAccessType accessType,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// Both nullable ints are passed on unchanged, null included. How a null is read is up
			// to the async implementation.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Nullable<System.Int32>, System.Nullable<System.Int32>, MailAccessType, SelroLia.DOCs.RPC.Client.ClientCallContext, MailAccessInfoCollectionRequestResult>(this.GetAccessAsync, accountId, ownerId, accessType, context);
		}

		/// <summary>
		/// Sends a whole list of MailAccessInfo entries in one call; success or failure comes back
		/// as a single BooleanRequestResult for the list.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveAccess")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> SaveAccessAsync
			(
				List<MailAccessInfo> access,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveAccess")]
		public virtual BooleanRequestResult SaveAccess
			(
				List<MailAccessInfo> access,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Collections.Generic.List<MailAccessInfo>, SelroLia.DOCs.RPC.Client.ClientCallContext, BooleanRequestResult>(this.SaveAccessAsync, access, context);
		}

		/// <summary>
		/// Returns the same MailAccountCollectionResult type as GetAccountTemplatesAsync and
		/// GetDependentAccountsAsync, so code that handles the result can be shared among the
		/// three.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAccounts")]
		public abstract System.Threading.Tasks.ValueTask<MailAccountCollectionResult> GetAccountsAsync
			(
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAccounts")]
		public virtual MailAccountCollectionResult GetAccounts
			(
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<SelroLia.DOCs.RPC.Client.ClientCallContext, MailAccountCollectionResult>(this.GetAccountsAsync, context);
		}

		/// <summary>
		/// Has the same signature and return type as GetAccountsAsync. Only the method name tells
		/// the two requests apart.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAccountTemplates")]
		public abstract System.Threading.Tasks.ValueTask<MailAccountCollectionResult> GetAccountTemplatesAsync
			(
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAccountTemplates")]
		public virtual MailAccountCollectionResult GetAccountTemplates
			(
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<SelroLia.DOCs.RPC.Client.ClientCallContext, MailAccountCollectionResult>(this.GetAccountTemplatesAsync, context);
		}

		/// <summary>
		/// Unlike GetAccessAsync and GetRulesAsync, the account id here is a plain int and cannot
		/// be left out.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetDependentAccounts")]
		public abstract System.Threading.Tasks.ValueTask<MailAccountCollectionResult> GetDependentAccountsAsync
			(
				System.Int32 accountId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetDependentAccounts")]
		public virtual MailAccountCollectionResult GetDependentAccounts
			(
				System.Int32 accountId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, MailAccountCollectionResult>(this.GetDependentAccountsAsync, accountId, context);
		}

		/// <summary>
		/// Identifies the account by a GuidKey, the same type that SaveAccountAsync returns inside
		/// its GuidKeyRequestResult.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteAccount")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> DeleteAccountAsync
			(
				GuidKey accountKey,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteAccount")]
		public virtual BooleanRequestResult DeleteAccount
			(
				GuidKey accountKey,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<GuidKey, SelroLia.DOCs.RPC.Client.ClientCallContext, BooleanRequestResult>(this.DeleteAccountAsync, accountKey, context);
		}

		/// <summary>
		/// The GuidKeyRequestResult carries the account's key, which callers can later pass to
		/// DeleteAccountAsync.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveAccount")]
		public abstract System.Threading.Tasks.ValueTask<GuidKeyRequestResult> SaveAccountAsync
			(
				Account account,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveAccount")]
		public virtual GuidKeyRequestResult SaveAccount
			(
				Account account,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<Account, SelroLia.DOCs.RPC.Client.ClientCallContext, GuidKeyRequestResult>(this.SaveAccountAsync, account, context);
		}

		/// <summary>
		/// The incoming flag travels with the message and the user id. SaveMessageAsync has no such
		/// flag and takes an ownerId instead.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveReceivedMessage")]
		public abstract System.Threading.Tasks.ValueTask<MessageSaveRequestResult> SaveReceivedMessageAsync
			(
				MailMessage message,
				System.Int32 userId,
				System.Boolean incoming,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveReceivedMessage")]
		public virtual MessageSaveRequestResult SaveReceivedMessage
			(
				MailMessage message,
				System.Int32 userId,
				System.Boolean incoming,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// Forwards message, userId, incoming and context in that order. The int and bool types
			// keep a mis-ordered call from compiling.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<MailMessage, System.Int32, System.Boolean, SelroLia.DOCs.RPC.Client.ClientCallContext, MessageSaveRequestResult>(this.SaveReceivedMessageAsync, message, userId, incoming, context);
		}

		/// <summary>
		/// Unlike MoveMessagesAsync, each entry is a pair of ints rather than a single id. The
		/// target folder and user follow as separate ints, and swapping those two still compiles.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("MoveMessagesToSentFolder")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> MoveMessagesToSentFolderAsync
			(
				List<Tuple<Int32, Int32>> userMessageIds,
				System.Int32 folderId,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("MoveMessagesToSentFolder")]
		public virtual BooleanRequestResult MoveMessagesToSentFolder
			(
				List<Tuple<Int32, Int32>> userMessageIds,
				System.Int32 folderId,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Collections.Generic.List<System.Tuple<System.Int32, System.Int32>>, System.Int32, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, BooleanRequestResult>(this.MoveMessagesToSentFolderAsync, userMessageIds, folderId, userId, context);
		}

		/// <summary>
		/// The first int is the folder and the last is the user, with the list between them. The
		/// result is a MessageCountRequestResult rather than a plain success flag.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SyncMessagesReadState")]
		public abstract System.Threading.Tasks.ValueTask<MessageCountRequestResult> SyncMessagesReadStateAsync
			(
				System.Int32 folderId,
				List<int> unreadUids,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SyncMessagesReadState")]
		public virtual MessageCountRequestResult SyncMessagesReadState
			(
				System.Int32 folderId,
				List<int> unreadUids,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// The argument order is folderId, unreadUids, userId, which differs from
			// MoveMessagesToSentFolder where the list comes first.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Collections.Generic.List<System.Int32>, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, MessageCountRequestResult>(this.SyncMessagesReadStateAsync, folderId, unreadUids, userId, context);
		}

		/// <summary>
		/// Takes the folder and the list of uids the caller considers current. Unlike most folder
		/// calls here, no user id is passed.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteUnusedMessages")]
		public abstract System.Threading.Tasks.ValueTask<DeleteUnusedMessagesResult> DeleteUnusedMessagesAsync
			(
				System.Int32 folderId,
				List<int> actualUids,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteUnusedMessages")]
		public virtual DeleteUnusedMessagesResult DeleteUnusedMessages
			(
				System.Int32 folderId,
				List<int> actualUids,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Collections.Generic.List<System.Int32>, SelroLia.DOCs.RPC.Client.ClientCallContext, DeleteUnusedMessagesResult>(this.DeleteUnusedMessagesAsync, folderId, actualUids, context);
		}

		/// <summary>
		/// Takes folder and user as two adjacent ints, so a swap compiles unnoticed. The answer
		/// comes back as a MailFolderUidsResult.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetFolderMinMaxUids")]
		public abstract System.Threading.Tasks.ValueTask<MailFolderUidsResult> GetFolderMinMaxUidsAsync
			(
				System.Int32 folderId,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetFolderMinMaxUids")]
		public virtual MailFolderUidsResult GetFolderMinMaxUids
			(
				System.Int32 folderId,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, MailFolderUidsResult>(this.GetFolderMinMaxUidsAsync, folderId, userId, context);
		}

		/// <summary>
		/// Both filters are nullable, as in GetAccessAsync, so either can be left out by passing
		/// null.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetRules")]
		public abstract System.Threading.Tasks.ValueTask<MailRuleCollectionResult> GetRulesAsync
			(
				System.Nullable<int> accountId,
				System.Nullable<int> userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetRules")]
		public virtual MailRuleCollectionResult GetRules
			(
				System.Nullable<int> accountId,
				System.Nullable<int> userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Nullable<System.Int32>, System.Nullable<System.Int32>, SelroLia.DOCs.RPC.Client.ClientCallContext, MailRuleCollectionResult>(this.GetRulesAsync, accountId, userId, context);
		}

		/// <summary>
		/// Saves a list of rules in one call and reports a single BooleanRequestResult.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveRules")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> SaveRulesAsync
			(
				List<MailRule> rules,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveRules")]
		public virtual BooleanRequestResult SaveRules
			(
				List<MailRule> rules,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Collections.Generic.List<MailRule>, SelroLia.DOCs.RPC.Client.ClientCallContext, BooleanRequestResult>(this.SaveRulesAsync, rules, context);
		}

		/// <summary>
		/// accountId and userId are plain ints here. folderTypes limits the request by
		/// MailItemType, and the list is passed on unchanged.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetFolders")]
		public abstract System.Threading.Tasks.ValueTask<MailFolderCollectionResult> GetFoldersAsync
			(
				System.Int32 accountId,
				System.Int32 userId,
				List<MailItemType> folderTypes,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetFolders")]
		public virtual MailFolderCollectionResult GetFolders
			(
				System.Int32 accountId,
				System.Int32 userId,
				List<MailItemType> folderTypes,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, System.Collections.Generic.List<MailItemType>, SelroLia.DOCs.RPC.Client.ClientCallContext, MailFolderCollectionResult>(this.GetFoldersAsync, accountId, userId, folderTypes, context);
		}

		/// <summary>
		/// Returns a GuidKeyRequestResult, like SaveAccountAsync, rather than a boolean.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveFolder")]
		public abstract System.Threading.Tasks.ValueTask<GuidKeyRequestResult> SaveFolderAsync
			(
				MailFolder folder,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveFolder")]
		public virtual GuidKeyRequestResult SaveFolder
			(
				MailFolder folder,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<MailFolder, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, GuidKeyRequestResult>(this.SaveFolderAsync, folder, userId, context);
		}

		/// <summary>
		/// Takes two folder ids in a row, and swapping folderId and newParentId still compiles. The
		/// order must be the folder being moved first, then its new parent.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("MoveFolder")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> MoveFolderAsync
			(
				System.Int32 folderId,
				System.Int32 newParentId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("MoveFolder")]
		public virtual BooleanRequestResult MoveFolder
			(
				System.Int32 folderId,
				System.Int32 newParentId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// Forwards folderId before newParentId, matching the async signature.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, BooleanRequestResult>(this.MoveFolderAsync, folderId, newParentId, context);
		}

		/// <summary>
		/// Takes the folder and the user; unlike MoveFolderAsync, the user id is required.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteFolder")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> DeleteFolderAsync
			(
				System.Int32 folderId,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteFolder")]
		public virtual BooleanRequestResult DeleteFolder
			(
				System.Int32 folderId,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, BooleanRequestResult>(this.DeleteFolderAsync, folderId, userId, context);
		}

		/// <summary>
		/// Takes only a message id and readBody. GetMessageAsync additionally needs a folder and a
		/// user.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAttachedMessage")]
		public abstract System.Threading.Tasks.ValueTask<MessageRequestResult> GetAttachedMessageAsync
			(
				System.Int32 messageId,
				System.Boolean readBody,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAttachedMessage")]
		public virtual MessageRequestResult GetAttachedMessage
			(
				System.Int32 messageId,
				System.Boolean readBody,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Boolean, SelroLia.DOCs.RPC.Client.ClientCallContext, MessageRequestResult>(this.GetAttachedMessageAsync, messageId, readBody, context);
		}

		/// <summary>
		/// Returns a ResponseReader over lists of messages rather than a single result object. The
		/// MessageReaderSettings argument is passed on unchanged.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetMessages")]
		public abstract System.Threading.Tasks.ValueTask<ResponseReader<List<MailMessage>>> GetMessagesAsync
			(
				MessageReaderSettings settings,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetMessages")]
		public virtual ResponseReader<List<MailMessage>> GetMessages
			(
				MessageReaderSettings settings,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// The synchronous form hands back the same ResponseReader type as the async one; only
			// the outer ValueTask is removed.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<MessageReaderSettings, SelroLia.DOCs.RPC.Client.ClientCallContext, SelroLia.DOCs.RPC.Client.ResponseReader<System.Collections.Generic.List<MailMessage>>>(this.GetMessagesAsync, settings, context);
		}

		/// <summary>
		/// Takes three ints in a row: messageId, folderId, userId. A call in the wrong order
		/// compiles, so keep this order in both the async and sync forms.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetMessage")]
		public abstract System.Threading.Tasks.ValueTask<MessageRequestResult> GetMessageAsync
			(
				System.Int32 messageId,
				System.Int32 folderId,
				System.Int32 userId,
				System.Boolean readBody,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetMessage")]
		public virtual MessageRequestResult GetMessage
			(
				System.Int32 messageId,
				System.Int32 folderId,
				System.Int32 userId,
				System.Boolean readBody,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// Forwards all four values in signature order, with readBody last before the context.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, System.Int32, System.Boolean, SelroLia.DOCs.RPC.Client.ClientCallContext, MessageRequestResult>(this.GetMessageAsync, messageId, folderId, userId, readBody, context);
		}

		/// <summary>
		/// Takes an item id, a user id and a MailItemType. The same call shape serves any item type
		/// the enum covers.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAttachments")]
		public abstract System.Threading.Tasks.ValueTask<AttachmentCollectionResult> GetAttachmentsAsync
			(
				System.Int32 itemId,
				System.Int32 userId,
				MailItemType type,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAttachments")]
		public virtual AttachmentCollectionResult GetAttachments
			(
				System.Int32 itemId,
				System.Int32 userId,
				MailItemType type,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, MailItemType, SelroLia.DOCs.RPC.Client.ClientCallContext, AttachmentCollectionResult>(this.GetAttachmentsAsync, itemId, userId, type, context);
		}

		/// <summary>
		/// Like GetAttachmentsAsync but without a user id; the body comes back wrapped in a
		/// StringRequestResult.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetBody")]
		public abstract System.Threading.Tasks.ValueTask<StringRequestResult> GetBodyAsync
			(
				System.Int32 itemId,
				MailItemType type,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetBody")]
		public virtual StringRequestResult GetBody
			(
				System.Int32 itemId,
				MailItemType type,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, MailItemType, SelroLia.DOCs.RPC.Client.ClientCallContext, StringRequestResult>(this.GetBodyAsync, itemId, type, context);
		}

		/// <summary>
		/// The second argument is named ownerId here, while SaveReceivedMessageAsync uses userId
		/// and an incoming flag.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveMessage")]
		public abstract System.Threading.Tasks.ValueTask<MessageSaveRequestResult> SaveMessageAsync
			(
				MailMessage message,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveMessage")]
		public virtual MessageSaveRequestResult SaveMessage
			(
				MailMessage message,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<MailMessage, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, MessageSaveRequestResult>(this.SaveMessageAsync, message, ownerId, context);
		}

		/// <summary>
		/// Answers with an Int32RequestResult rather than the BooleanRequestResult of
		/// MoveMessagesToSentFolderAsync. It also takes plain ids instead of pairs.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("MoveMessages")]
		public abstract System.Threading.Tasks.ValueTask<Int32RequestResult> MoveMessagesAsync
			(
				List<int> userMessageIds,
				System.Int32 folderId,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("MoveMessages")]
		public virtual Int32RequestResult MoveMessages
			(
				List<int> userMessageIds,
				System.Int32 folderId,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Collections.Generic.List<System.Int32>, System.Int32, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, Int32RequestResult>(this.MoveMessagesAsync, userMessageIds, folderId, userId, context);
		}

		/// <summary>
		/// Takes the ids and the user; the result reports success as a BooleanRequestResult.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteMessages")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> DeleteMessagesAsync
			(
				List<int> userMessageIds,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteMessages")]
		public virtual BooleanRequestResult DeleteMessages
			(
				List<int> userMessageIds,
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Collections.Generic.List<System.Int32>, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, BooleanRequestResult>(this.DeleteMessagesAsync, userMessageIds, userId, context);
		}

		/// <summary>
		/// A nullable readDate lets a caller pass null as well as a date. The parameter order is
		/// ids, readDate, ownerId, which differs from SetTaskReadDateAsync.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SetMessageReadDate")]
		public abstract System.Threading.Tasks.ValueTask<Int32RequestResult> SetMessageReadDateAsync
			(
				List<int> userMessageIds,
				System.Nullable<DateTime> readDate,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SetMessageReadDate")]
		public virtual Int32RequestResult SetMessageReadDate
			(
				List<int> userMessageIds,
				System.Nullable<DateTime> readDate,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// Forwards userMessageIds, readDate, ownerId in that order. Mixing this up with
			// SetTaskReadDate's order fails to compile because of the differing types.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Collections.Generic.List<System.Int32>, System.Nullable<System.DateTime>, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, Int32RequestResult>(this.SetMessageReadDateAsync, userMessageIds, readDate, ownerId, context);
		}

		/// <summary>
		/// Returns a ResponseReader over task lists, mirroring GetMessagesAsync. The same
		/// TaskReaderSettings type is also what CancelTasksAsync takes.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetTasks")]
		public abstract System.Threading.Tasks.ValueTask<ResponseReader<List<MailTask>>> GetTasksAsync
			(
				TaskReaderSettings settings,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetTasks")]
		public virtual ResponseReader<List<MailTask>> GetTasks
			(
				TaskReaderSettings settings,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<TaskReaderSettings, SelroLia.DOCs.RPC.Client.ClientCallContext, SelroLia.DOCs.RPC.Client.ResponseReader<System.Collections.Generic.List<MailTask>>>(this.GetTasksAsync, settings, context);
		}

		/// <summary>
		/// The bool sits between the two ints, taskId and ownerId. GetAttachedTaskAsync has no
		/// ownerId.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetTask")]
		public abstract System.Threading.Tasks.ValueTask<TaskRequestResult> GetTaskAsync
			(
				System.Int32 taskId,
				System.Boolean readBody,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetTask")]
		public virtual TaskRequestResult GetTask
			(
				System.Int32 taskId,
				System.Boolean readBody,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Boolean, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, TaskRequestResult>(this.GetTaskAsync, taskId, readBody, ownerId, context);
		}

		/// <summary>
		/// The order here is ids, ownerId, readDate, the reverse of SetMessageReadDateAsync for the
		/// last two arguments.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SetTaskReadDate")]
		public abstract System.Threading.Tasks.ValueTask<Int32RequestResult> SetTaskReadDateAsync
			(
				List<int> taskUserIds,
				System.Int32 ownerId,
				System.Nullable<DateTime> readDate,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SetTaskReadDate")]
		public virtual Int32RequestResult SetTaskReadDate
			(
				List<int> taskUserIds,
				System.Int32 ownerId,
				System.Nullable<DateTime> readDate,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Collections.Generic.List<System.Int32>, System.Int32, System.Nullable<System.DateTime>, SelroLia.DOCs.RPC.Client.ClientCallContext, Int32RequestResult>(this.SetTaskReadDateAsync, taskUserIds, ownerId, readDate, context);
		}

		/// <summary>
		/// Returns a TaskSaveRequestResult, a different type from the MessageSaveRequestResult of
		/// SaveMessageAsync.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveTask")]
		public abstract System.Threading.Tasks.ValueTask<TaskSaveRequestResult> SaveTaskAsync
			(
				MailTask task,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveTask")]
		public virtual TaskSaveRequestResult SaveTask
			(
				MailTask task,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<MailTask, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, TaskSaveRequestResult>(this.SaveTaskAsync, task, ownerId, context);
		}

		/// <summary>
		/// Takes task-user ids and an owner, matching the shape of DeleteMessagesAsync.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteTasks")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> DeleteTasksAsync
			(
				List<int> taskUserIds,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteTasks")]
		public virtual BooleanRequestResult DeleteTasks
			(
				List<int> taskUserIds,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Collections.Generic.List<System.Int32>, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, BooleanRequestResult>(this.DeleteTasksAsync, taskUserIds, ownerId, context);
		}

		/// <summary>
		/// Takes taskId and ownerId as two adjacent ints, so a swap compiles unnoticed.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetTaskExecutors")]
		public abstract System.Threading.Tasks.ValueTask<TaskExecutorCollectionResult> GetTaskExecutorsAsync
			(
				System.Int32 taskId,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetTaskExecutors")]
		public virtual TaskExecutorCollectionResult GetTaskExecutors
			(
				System.Int32 taskId,
				System.Int32 ownerId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, TaskExecutorCollectionResult>(this.GetTaskExecutorsAsync, taskId, ownerId, context);
		}

		/// <summary>
		/// Answers with an Int32RequestResult. The events raised through
		/// RaiseUnreadTaskCountChanged carry a bare int instead.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetUnreadTaskCount")]
		public abstract System.Threading.Tasks.ValueTask<Int32RequestResult> GetUnreadTaskCountAsync
			(
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetUnreadTaskCount")]
		public virtual Int32RequestResult GetUnreadTaskCount
			(
				System.Int32 userId,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, Int32RequestResult>(this.GetUnreadTaskCountAsync, userId, context);
		}

		/// <summary>
		/// Has the same shape as GetAttachedMessageAsync: an id and readBody, with no owner.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAttachedTask")]
		public abstract System.Threading.Tasks.ValueTask<TaskRequestResult> GetAttachedTaskAsync
			(
				System.Int32 taskId,
				System.Boolean readBody,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetAttachedTask")]
		public virtual TaskRequestResult GetAttachedTask
			(
				System.Int32 taskId,
				System.Boolean readBody,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Boolean, SelroLia.DOCs.RPC.Client.ClientCallContext, TaskRequestResult>(this.GetAttachedTaskAsync, taskId, readBody, context);
		}

		/// <summary>
		/// Accepting takes a date, a cancelOther flag and a MailMessage for the notification. Like
		/// the other status-change calls, it returns a ChangeTaskStatusRequestResult.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("AcceptTask")]
		public abstract System.Threading.Tasks.ValueTask<ChangeTaskStatusRequestResult> AcceptTaskAsync
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				System.DateTime acceptDate,
				System.Boolean cancelOther,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("AcceptTask")]
		public virtual ChangeTaskStatusRequestResult AcceptTask
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				System.DateTime acceptDate,
				System.Boolean cancelOther,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// Forwards six values in signature order, from taskUserId through notification,
			// followed by the context.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, System.DateTime, System.Boolean, MailMessage, SelroLia.DOCs.RPC.Client.ClientCallContext, ChangeTaskStatusRequestResult>(this.AcceptTaskAsync, taskUserId, ownerId, acceptDate, cancelOther, notification, context);
		}

		/// <summary>
		/// Has the same parameter types and order as CancelTaskAsync, so the method name alone
		/// decides whether a task is rejected or cancelled.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("RejectTask")]
		public abstract System.Threading.Tasks.ValueTask<ChangeTaskStatusRequestResult> RejectTaskAsync
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				System.String comment,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("RejectTask")]
		public virtual ChangeTaskStatusRequestResult RejectTask
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				System.String comment,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, System.String, MailMessage, SelroLia.DOCs.RPC.Client.ClientCallContext, ChangeTaskStatusRequestResult>(this.RejectTaskAsync, taskUserId, ownerId, comment, notification, context);
		}

		/// <summary>
		/// comment and extendedData are both strings, separated only by completeDate. Swapping them
		/// is caught by the compiler only if the date moves too.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("CompleteTask")]
		public abstract System.Threading.Tasks.ValueTask<ChangeTaskStatusRequestResult> CompleteTaskAsync
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				System.String comment,
				System.DateTime completeDate,
				System.String extendedData,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("CompleteTask")]
		public virtual ChangeTaskStatusRequestResult CompleteTask
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				System.String comment,
				System.DateTime completeDate,
				System.String extendedData,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// Forwards comment, completeDate and extendedData in exactly the async order. Keep
			// this list aligned with the signature when parameters change.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, System.String, System.DateTime, System.String, MailMessage, SelroLia.DOCs.RPC.Client.ClientCallContext, ChangeTaskStatusRequestResult>(this.CompleteTaskAsync, taskUserId, ownerId, comment, completeDate, extendedData, notification, context);
		}

		/// <summary>
		/// Takes the same (int, int, string, MailMessage) shape as RejectTaskAsync.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("CancelTask")]
		public abstract System.Threading.Tasks.ValueTask<ChangeTaskStatusRequestResult> CancelTaskAsync
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				System.String comment,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("CancelTask")]
		public virtual ChangeTaskStatusRequestResult CancelTask
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				System.String comment,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, System.String, MailMessage, SelroLia.DOCs.RPC.Client.ClientCallContext, ChangeTaskStatusRequestResult>(this.CancelTaskAsync, taskUserId, ownerId, comment, notification, context);
		}

		/// <summary>
		/// Takes no comment, only the ids and a notification message. RestoreTaskAsync has the
		/// identical shape.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SuspendTask")]
		public abstract System.Threading.Tasks.ValueTask<ChangeTaskStatusRequestResult> SuspendTaskAsync
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SuspendTask")]
		public virtual ChangeTaskStatusRequestResult SuspendTask
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, MailMessage, SelroLia.DOCs.RPC.Client.ClientCallContext, ChangeTaskStatusRequestResult>(this.SuspendTaskAsync, taskUserId, ownerId, notification, context);
		}

		/// <summary>
		/// Same signature as SuspendTaskAsync; only the name selects the transition.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("RestoreTask")]
		public abstract System.Threading.Tasks.ValueTask<ChangeTaskStatusRequestResult> RestoreTaskAsync
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("RestoreTask")]
		public virtual ChangeTaskStatusRequestResult RestoreTask
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, MailMessage, SelroLia.DOCs.RPC.Client.ClientCallContext, ChangeTaskStatusRequestResult>(this.RestoreTaskAsync, taskUserId, ownerId, notification, context);
		}

		/// <summary>
		/// Takes three consecutive ints: taskUserId, ownerId, percentComplete. Swapping any of them
		/// compiles, so the order matters.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("UpdateTaskPercentComplete")]
		public abstract System.Threading.Tasks.ValueTask<ChangeTaskStatusRequestResult> UpdateTaskPercentCompleteAsync
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				System.Int32 percentComplete,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("UpdateTaskPercentComplete")]
		public virtual ChangeTaskStatusRequestResult UpdateTaskPercentComplete
			(
				System.Int32 taskUserId,
				System.Int32 ownerId,
				System.Int32 percentComplete,
				MailMessage notification,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// Passes percentComplete as given; nothing here checks its range.
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, System.Int32, MailMessage, SelroLia.DOCs.RPC.Client.ClientCallContext, ChangeTaskStatusRequestResult>(this.UpdateTaskPercentCompleteAsync, taskUserId, ownerId, percentComplete, notification, context);
		}

		/// <summary>
		/// Returns a bare int, not a result wrapper, so this call carries no separate success flag.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveReminder")]
		public abstract System.Threading.Tasks.ValueTask<System.Int32> SaveReminderAsync
			(
				ReminderData data,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("SaveReminder")]
		public virtual System.Int32 SaveReminder
			(
				ReminderData data,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<ReminderData, SelroLia.DOCs.RPC.Client.ClientCallContext, System.Int32>(this.SaveReminderAsync, data, context);
		}

		/// <summary>
		/// Returns a bare bool rather than a BooleanRequestResult.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteReminder")]
		public abstract System.Threading.Tasks.ValueTask<System.Boolean> DeleteReminderAsync
			(
				System.Int32 id,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("DeleteReminder")]
		public virtual System.Boolean DeleteReminder
			(
				System.Int32 id,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, System.Boolean>(this.DeleteReminderAsync, id, context);
		}

		/// <summary>
		/// Returns the list itself rather than a result object. The synchronous form hands the same
		/// list type back to its caller.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetReminders")]
		public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ReminderData>> GetRemindersAsync
			(
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetReminders")]
		public virtual System.Collections.Generic.List<ReminderData> GetReminders
			(
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<SelroLia.DOCs.RPC.Client.ClientCallContext, System.Collections.Generic.List<ReminderData>>(this.GetRemindersAsync, context);
		}

		/// <summary>
		/// Both parameters are ints, passed in the order referenceGuid, objectID. A swap would
		/// compile.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetReminderForReferenceObject")]
		public abstract System.Threading.Tasks.ValueTask<ReferenceObjectReminderData> GetReminderForReferenceObjectAsync
			(
				System.Int32 referenceGuid,
				System.Int32 objectID,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetReminderForReferenceObject")]
		public virtual ReferenceObjectReminderData GetReminderForReferenceObject
			(
				System.Int32 referenceGuid,
				System.Int32 objectID,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, ReferenceObjectReminderData>(this.GetReminderForReferenceObjectAsync, referenceGuid, objectID, context);
		}

		/// <summary>
		/// Takes a single int id and returns a MailItemReminderData directly.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("GetReminderForMailItem")]
		public abstract System.Threading.Tasks.ValueTask<MailItemReminderData> GetReminderForMailItemAsync
			(
				System.Int32 mailID,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		[SelroLia.DOCs.RPC.Services.AttachedTo("GetReminderForMailItem")]
		public virtual MailItemReminderData GetReminderForMailItem
			(
				System.Int32 mailID,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			return SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<System.Int32, SelroLia.DOCs.RPC.Client.ClientCallContext, MailItemReminderData>(this.GetReminderForMailItemAsync, mailID, context);
		}

		/// <summary>
		/// The only operation with a non-generic ValueTask, so it produces no value.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("CancelTasks")]
		public abstract System.Threading.Tasks.ValueTask CancelTasksAsync
			(
				TaskReaderSettings settings,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			);

		/// <summary>
		/// void, because CancelTasksAsync yields no result to return.
		/// </summary>
		[SelroLia.DOCs.RPC.Services.AttachedTo("CancelTasks")]
		public virtual void CancelTasks
			(
				TaskReaderSettings settings,
				SelroLia.DOCs.RPC.Client.ClientCallContext context = null
			)
		{
			// Uses the Execute form without a result type argument. Only settings and context are
			// passed, and nothing is returned.
			SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute<TaskReaderSettings, SelroLia.DOCs.RPC.Client.ClientCallContext>(this.CancelTasksAsync, settings, context);
		}

		/// <summary>
		/// Built once by the static initializer and shared by every instance. It holds the
		/// namespace and the "AppMail" name, InstanceMode's default value and TransferMode.Default.
		/// </summary>
		public static SelroLia.DOCs.RPC.Services.ServiceInfo Info { get; } = new SelroLia.DOCs.RPC.Services.ServiceInfo("SelroLia.DOCs.Data.Mail.Services", "AppMail", default(SelroLia.DOCs.RPC.Services.InstanceMode), SelroLia.DOCs.RPC.Services.TransferMode.Default);
	}

	#endregion
}
