#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Server.Mail;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.WCF;

using ServerService = SelroLia.DOCs.Server.ApplicationServerService;

#endregion Using Directives

namespace SelroLia.DOCs.Server
{
	#region Class ApplicationServer ------------------------------------------------------------------------------------

	internal partial class ApplicationServer : IApplicationServer, ILoggingData, IDisposable, IMailServer, IMailFileServer
	{
		#region Реализация интерфейса IMailServer

		/// <summary>
		/// Returns the mail categories from AccountsGateway.GetCategories; on failure only Error is
		/// set and Objects is left as the new result object holds it.
		/// </summary>
		public MailCategoryCollectionRequestResult GetCategories()
		{
			MailCategoryCollectionRequestResult result = new MailCategoryCollectionRequestResult();

			// The session name is what session.Method reports in error results, so it must match
			// the operation name for errors to be traced to the right call; the session is
			// disposed before the result is returned.
			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetCategories"))
			{
				try
				{
					// A new gateway is built per call over the session's database, so no gateway
					// state is shared between requests.
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
					result.Objects = gateway.GetCategories();
				}
				catch (QueryExecuteException e)
				{
					// The specific QueryExecuteException handler must stay above the general
					// Exception handler, or database errors would lose their query and error type.
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Saves the given access entries in one gateway call and reports the gateway's boolean
		/// answer in Value.
		/// </summary>
		public BooleanRequestResult SaveAccess(List<MailAccessInfo> access)
		{
			BooleanRequestResult result = new BooleanRequestResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "SaveAccess"))
			{
                try
                {
                    AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
                    result.Value = gateway.SaveAccess(access);
                }
                catch (QueryExecuteException e)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
                }
                catch (Exception e)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, e);
                }
			}

            return result;
		}

		/// <summary>
		/// The nullable account and owner filters are passed to the gateway unchanged; how a null
		/// filter narrows the query is decided there.
		/// </summary>
		public MailAccessInfoCollectionRequestResult GetAccess(int? accountId, int? ownerId, MailAccessType accessType)
		{
			MailAccessInfoCollectionRequestResult result = new MailAccessInfoCollectionRequestResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetAccess"))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
					result.Objects = gateway.GetAccess(accountId, ownerId, accessType);
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Saves the given mail rules; the list is handed to the gateway as is, so empty or null
		/// lists are handled, or not, by AccountsGateway.SaveRules.
		/// </summary>
		public BooleanRequestResult SaveRules(List<MailRule> rules)
		{
			BooleanRequestResult result = new BooleanRequestResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "SaveRules"))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
					result.Value = gateway.SaveRules(rules);
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Reads rules filtered by optional account and user ids, in the same session-and-gateway
		/// pattern as the other read methods.
		/// </summary>
		public MailRuleCollectionResult GetRules(int? accountId, int? userId)
		{
			MailRuleCollectionResult result = new MailRuleCollectionResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetRules"))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
					result.Objects = gateway.GetRules(accountId, userId);
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the accounts visible through the current SessionData.
		/// </summary>
		public MailAccountCollectionResult GetAccounts()
		{
			MailAccountCollectionResult result = new MailAccountCollectionResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetAccounts"))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
					result.Objects = gateway.GetAccounts();
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Same as GetAccounts, but the collection comes from the gateway's template query.
		/// </summary>
		public MailAccountCollectionResult GetAccountTemplates()
		{
			MailAccountCollectionResult result = new MailAccountCollectionResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetAccountTemplates"))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
					result.Objects = gateway.GetAccountTemplates();
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Lists the accounts the gateway reports as dependent on the given account id.
		/// </summary>
		public MailAccountCollectionResult GetDependentAccounts(int accountId)
		{
			MailAccountCollectionResult result = new MailAccountCollectionResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetDependentAccounts"))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
					result.Objects = gateway.GetDependentAccounts(accountId);
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Unlike the plain read methods, the session here also receives the account itself as an
		/// argument.
		/// </summary>
		public GuidKeyRequestResult SaveAccount(Account account)
		{
			GuidKeyRequestResult result = new GuidKeyRequestResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "SaveAccount", account))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
                    // The configuration flags let the gateway know whether attachments live on
                    // disk and in which folder; the result Value is the key the gateway returns
                    // for the saved account.
                    result.Value = gateway.SaveAccount(
                        account,
                        ServerService.Config.SaveMailFileAttachmentsOnDisk,
                        ServerService.Config.MailFileAttachmentsFolder);
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Applies the client's list of unread uids to the folder and also returns the folder's
		/// total and unread message counts taken from the gateway's out parameters.
		/// </summary>
		public MessageCountRequestResult SyncMessagesReadState(int folderId, List<int> unreadUids, int userId)
		{
			var result = new MessageCountRequestResult();

			using (var session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "SyncMessagesReadState", folderId, unreadUids))
			{
				try
				{
					var gateway = new MessagesGateway(session.Database, this.SessionData);

                    int messageCount = 0, unreadMessageCount = 0;
                    // The out values are copied into the result only after the call returns, so if
                    // it throws, MessageCount and UnreadMessageCount keep their defaults and only
                    // Error is filled.
                    result.Value = gateway.SyncMessagesReadState(folderId, unreadUids, userId, out messageCount, out unreadMessageCount);
                    result.MessageCount = messageCount;
                    result.UnreadMessageCount = unreadMessageCount;
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Given the uids still present on the mail server, lets the gateway delete stale messages
		/// and report which uids are not loaded yet and which were deleted.
		/// </summary>
		public DeleteUnusedMessagesResult DeleteUnusedMessages(int folderId, List<int> actualUids)
		{
			DeleteUnusedMessagesResult result = new DeleteUnusedMessagesResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "DeleteUnusedMessages", folderId, actualUids))
			{
				try
				{
					var gateway = new MessagesGateway(session.Database, this.SessionData);

					List<int> notLoaded, deleted;
					// Both out lists are written into the result only when the gateway returns
					// normally.
					gateway.DeleteUnusedMessages(folderId, actualUids, out notLoaded, out deleted);
					result.NotLoaded = notLoaded;
					result.Deleted = deleted;
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Deletion gets the same attachment settings as SaveAccount so the gateway can act on
		/// attachments stored on disk as well as on database rows.
		/// </summary>
		public BooleanRequestResult DeleteAccount(GuidKey accountKey)
		{
			BooleanRequestResult result = new BooleanRequestResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "DeleteAccount", accountKey))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
                    result.Value = gateway.DeleteAccount(
                        accountKey,
                        ServerService.Config.SaveMailFileAttachmentsOnDisk,
                        ServerService.Config.MailFileAttachmentsFolder);
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the lowest and highest uid the gateway finds for the folder and user; only
		/// folderId is passed to the session.
		/// </summary>
		public MailFolderUidsResult GetFolderMinMaxUids(int folderId, int userId)
		{
			MailFolderUidsResult result = new MailFolderUidsResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetFolderMinMaxUids", folderId))
			{
				try
				{
					var gateway = new AccountsGateway(session.Database, this.SessionData);

					int minUid, maxUid;
					gateway.GetFolderMinMaxUids(folderId, userId, out minUid, out maxUid);
					result.MinUid = minUid;
					result.MaxUid = maxUid;
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Reads an account's folders for a user, limited to the requested folder types.
		/// </summary>
		public MailFolderCollectionResult GetFolders(int accountId, int userId, List<MailItemType> folderTypes)
		{
			MailFolderCollectionResult result = new MailFolderCollectionResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetFolders"))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
					result.Objects = gateway.GetFolders(accountId, userId, folderTypes);
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Saves a folder and returns the key the gateway assigns.
		/// </summary>
		public GuidKeyRequestResult SaveFolder(MailFolder folder, int userId)
		{
			GuidKeyRequestResult result = new GuidKeyRequestResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "SaveFolder", folder))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
					result.Value = gateway.SaveFolder(folder, userId);
				}
				catch (AccountsGateway.FolderIsSystemException)
				{
					// A system folder refusal is reported as the fixed SaveFolderFailed code,
					// without the method or exception details used by the other handlers.
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.SaveFolderFailed);
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Moves a folder under a new parent; each rule the gateway can break has its own error
		/// code.
		/// </summary>
		public BooleanRequestResult MoveFolder(int folderId, int newParentId)
		{
			BooleanRequestResult result = new BooleanRequestResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "MoveFolder", folderId, newParentId))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
					result.Value = gateway.MoveFolder(folderId, newParentId);
				}
				catch (AccountsGateway.FolderIsSystemException)
				{
					// Each gateway exception class is turned into its own RequestErrorCode, so the
					// client can tell a system folder, a missing parent and a move into itself
					// apart.
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.MoveFolderFailed);
				}
				catch (AccountsGateway.NewParentFolderNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.NewParentFolderNotFound);
				}
				catch (AccountsGateway.MoveFolderIntoItselfException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.CannotMoveFolderIntoItself);
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Deletes a folder for a user; the third gateway argument is always passed as true from
		/// here.
		/// </summary>
		public BooleanRequestResult DeleteFolder(int folderId, int userId)
		{
			BooleanRequestResult result = new BooleanRequestResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "DeleteFolder", folderId))
			{
				try
				{
					AccountsGateway gateway = new AccountsGateway(session.Database, this.SessionData);
					result.Value = gateway.DeleteFolder(folderId, userId, true);
				}
				catch (AccountsGateway.FolderIsSystemException)
				{
					// Deleting a system folder yields the fixed DeleteFolderFailed code.
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.DeleteFolderFailed);
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		/// <summary>
		/// Streams messages to the caller through the duplex callback channel and returns only the
		/// part count and the message counts in the direct reply.
		/// </summary>
		public MessagesRequestResult GetMessages(Guid requestGuid, MessageReaderSettings settings)
		{
            MessagesRequestResult result = new MessagesRequestResult();

            using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetMessages", requestGuid, settings))
            {
                // The callback channel is fetched before the try block, so this call needs a
                // current WCF operation context with a callback contract, and a failure here
                // leaves the method without a result object being returned.
                var chanel = System.ServiceModel.OperationContext.Current.GetCallbackChannel<IMailServerCallback>();
                // The original timeout is saved so the finally block can undo the per-page
                // extensions made below.
                var currentOperationTimeout = ((System.ServiceModel.IContextChannel)chanel).OperationTimeout;
                try
                {
                    using (var reader = new MessageReader(settings, session.Database, this.SessionData))
                    {
                        // Each MoveNext yields one page; empty pages are skipped and neither sent
                        // nor counted in PartCount.
                        while (reader.MoveNext())
                        {
                            if (reader.Current.Count != 0)
                            {
                                var partResult = new MessageCollectionResult();
                                partResult.RequestGuid = requestGuid;
                                partResult.Objects = reader.Current;

                                // Parts are sent only while the channel is Created or Opened; any
                                // other state ends the call at once.
                                switch (((System.ServiceModel.IContextChannel)chanel).State)
                                {
                                    case System.ServiceModel.CommunicationState.Created:
                                    case System.ServiceModel.CommunicationState.Opened:
                                        // Sending on the thread pool lets reading continue without
                                        // waiting for the client, so parts may arrive out of
                                        // order; the key carries the part index. PartCount++ is
                                        // read at queue time, so three non-empty pages get indexes
                                        // 0, 1 and 2 and PartCount ends at 3.
                                        ThreadPool.QueueUserWorkItem(
                                            (state) =>
                                            {
                                                try
                                                {
                                                    // The state object is unboxed back into the index
                                                    // and the page that were queued with it.
                                                    var arg = (KeyValuePair<int, MessageCollectionResult>)state;
                                                    // Any exception from the callback is swallowed
                                                    // inside the worker, since an unhandled exception on
                                                    // a thread-pool thread would end the process.
                                                    chanel.ReceiveMessagesPart(arg.Key, arg.Value);
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            },
                                            new KeyValuePair<int, MessageCollectionResult>(result.PartCount++, partResult));
                                        // Every page that is not the last adds 30 seconds to the
                                        // channel timeout; with a 60 second timeout and four pages
                                        // the timeout reaches 150 seconds before the finally block
                                        // restores it.
                                        if (!reader.IsLastPage)
                                        {
                                            ((System.ServiceModel.IContextChannel)chanel).OperationTimeout += TimeSpan.FromSeconds(30);
                                        }
                                        break;
                                    default:
                                        // The caller gets null instead of a result, so no counts
                                        // or errors are reported when the channel is closing,
                                        // closed or faulted; the finally block and the using
                                        // blocks still run.
                                        return null;
                                }
                            }
                        }

                        // The totals are taken only after the reader has gone through every page.
                        result.MessageCount = reader.MessageCount;
                        result.UnreadMessageCount = reader.UnreadMessageCount;
                    }
                }
                catch (QueryExecuteException e)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
                }
                catch (Exception e)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, e);
                }
                finally
                {
                    ((System.ServiceModel.IContextChannel)chanel).OperationTimeout = currentOperationTimeout;
                }
			}

			return result;
		}

		/// <summary>
		/// Reads one attached message by id; readBody is passed to the gateway to decide whether
		/// the body is loaded.
		/// </summary>
		public MessageRequestResult GetAttachedMessage(int messageId, bool readBody)
		{
			MessageRequestResult result = new MessageRequestResult();

			using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(this.SessionData.ClientViewId, "GetAttachedMessage", messageId, readBody))
			{
				try
				{
					var gateway = new MessagesGateway(session.Database, this.SessionData);
					// On failure Value keeps its default and Error is set, the same pattern as
					// every other method here.
					result.Value = gateway.GetAttachedMessage(messageId, readBody);
				}
				catch (QueryExecuteException e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e.Query, e.ErrorMessage, e.DatabaseErrorType);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}
			}

			return result;
		}

		#endregion Реализация интерфейса IMailServer
	}

	#endregion Class ApplicationServer
}
