/*
 * Stores mail messages and keeps them in step with the mail server. Each message is a MailItems
 * row. It is linked by the same id to one MailMessageParameters row holding the serialized
 * addresses, UID and account. Each user has a MailMessageUserParams row with folder, read date and
 * sender flag, and the message also has MailMessageUsers address rows and attachment rows. Most
 * methods queue query builders into a Batch and run it once, so inserts of child rows can pick up
 * the new item identity. Deleting flags address rows and removes per-user rows, then a thread-pool
 * pass removes MailItems rows that nothing still references.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Server.Mail.Cache;
using MailFolderKinds = SelroLia.DOCs.Common.Mail.MailFolders;

namespace SelroLia.DOCs.Server.Mail
{
	/// <summary>
	/// Gateway for mail messages. Every public operation builds its queries against the Database
	/// and Session it was created with.
	/// </summary>
	public class MessagesGateway : MailGateway
	{
		/// <summary>
		/// Thrown by both SaveMessage overloads when a second From address is met. The throw
		/// happens before the batch runs, so nothing is written.
		/// </summary>
		public class NotOneFromAddressException : Exception
		{
			public NotOneFromAddressException()
			{
			}
		}

		public class MessageFromOtherUserException : Exception
		{
			public MessageFromOtherUserException()
			{
			}
		}

		/// <summary>
		/// Thrown by the owner-based SaveMessage when no From address is found, including when
		/// Addresses is null.
		/// </summary>
		public class FromAddressNotFoundException : Exception
		{
			public FromAddressNotFoundException()
			{
			}
		}

		/// <summary>
		/// Thrown by the owner-based SaveMessage when a message with a SentDate has no To address.
		/// Copy addresses do not count as recipients.
		/// </summary>
		public class NoAddressForSendException : Exception
		{
			public NoAddressForSendException()
			{
			}
		}

        public MessagesGateway(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public MessagesGateway(Gateway gateway)
            : base(gateway)
        {
        }

        /// <summary>
        /// Returns a message that is referenced as a mail-item attachment, or null when the
        /// attachment access check fails or no row is read.
        /// </summary>
        public MailMessage GetAttachedMessage(int messageId, bool readBody)
        {
            if (!CheckUserAttachmentAccess(messageId, AttachmentType.MailItem))
            {
                return null;
            }

            // Reads exactly one item by id with FolderId 0. IgnoreUsers is set on the reader, so
            // the lookup is not tied to the current user's folder rows.
            MessageReaderSettings settings = new MessageReaderSettings()
            {
                ItemId = messageId,
                ReadBody = readBody,
                FolderId = 0,
                Count = 1,
            };

            using (MessageReader reader = new MessageReader(settings, Database, Session) { IgnoreUsers = true })
            {
                // MoveNext yields a batch of messages in Current. The first message is returned
                // only when a batch exists and is not empty.
                return reader.MoveNext() && reader.Current.Count > 0 ? reader.Current.First() : null;
            }
        }

        /// <summary>
        /// Each tuple pairs a per-user row PK (Item1) with a server UID (Item2). For the user's
        /// rows that are not already in the target folder, it stores the UID on the message and
        /// touches LastModifier, then moves those rows. It returns true only when the folder is
        /// valid and some row changed.
        /// </summary>
        public bool MoveMessageToSentFolder(List<Tuple<int, int>> userMessageIds, int folderId, int userId)
        {
            Batch batch = new Batch(Database);

		    // Picks only rows owned by userId that are outside the target folder, so messages
		    // already there keep their current UID.
		    SelectQueryBuilder selectQuery =
		        SelectQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
		            .Distinct(true)
		            .AddField(MailMessageUserParams.PK)
		            .AddField(MailMessageUserParams.ItemID)
		            .WithTerm(MailMessageUserParams.UserID, OperationType.Equal, userId)
		            .WithTerm(MailMessageUserParams.FolderID, OperationType.NotEqual, folderId)
		            .WithOneOfTerm(MailMessageUserParams.PK, userMessageIds.Select(t => t.Item1));

            // The rows are read in their own session before anything is changed. The updates below
            // are only queued in the batch and run later.
            using (new DatabaseSession(Database))
            using (DbDataReader reader = selectQuery.ExecuteReader())
            {
                while (reader.Read())
                {
		            int userItemId = reader.GetInt32(0);
		            int messageId = reader.GetInt32(1);
		            // A linear search in which the first tuple with a matching Item1 wins. For
		            // input [(10, 500), (10, 600)], row 10 gets UID 500.
		            Tuple<int, int> ids = userMessageIds.FirstOrDefault(t => t.Item1 == userItemId);

		            if (ids != null)
		            {
		                UpdateQueryBuilder parametersQuery =
		                    UpdateQueryBuilder.Create(SystemTables.MailMessageParameters, Database)
		                        .UpdateWithRowLock();
		                // The UID lives on the shared parameters row, keyed by the message item id
		                // read in column 1.
		                parametersQuery.SetFieldValue(MailMessageParameters.UID, ids.Item2);
		                parametersQuery.Where.AddTerm(MailMessageParameters.PK, OperationType.Equal, messageId);
		                batch.AddQuery(parametersQuery);

		                UpdateQueryBuilder itemQuery =
		                    UpdateQueryBuilder.Create(SystemTables.MailItems, Database)
		                        .UpdateWithRowLock();
		                // LastModifier is set to local server time, escaped as a literal.
		                itemQuery.SetFieldValue(MailItems.LastModifier, itemQuery.Escape(DateTime.Now));
		                itemQuery.Where.AddTerm(MailItems.PK, OperationType.Equal, messageId);
		                batch.AddQuery(itemQuery);
		            }
                }
            }

		    // This WHERE clause repeats the select's conditions, so the folder move touches the
		    // same rows whose UIDs were just queued.
		    UpdateQueryBuilder updateQuery =
		        UpdateQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
		            .UpdateWithRowLock();
		    updateQuery.SetFieldValue(MailMessageUserParams.FolderID, folderId);
		    updateQuery.Where.AddTerm(MailMessageUserParams.UserID, OperationType.Equal, userId);
		    updateQuery.Where.AddTerm(MailMessageUserParams.FolderID, OperationType.NotEqual, folderId);
		    updateQuery.Where.AddOneOfTerm(MailMessageUserParams.PK, userMessageIds.Select(t => t.Item1));
		    batch.AddQuery(updateQuery);

            // The target folder must exist and belong either to this user or to UserID 0.
            SelectQueryBuilder folderQuery =
                SelectQueryBuilder.Create(SystemTables.MailFolders, Database)
                    .AddField(MailFolders.PK)
                    .WithTerm(MailFolders.PK, OperationType.Equal, folderId)
                    .WithOneOfTerm(MailFolders.UserID, new[] { 0, userId });

            // The folder check and the batch run inside one named session. Commit is called only
            // when the batch changed at least one row.
            using (DatabaseSession session = new DatabaseSession(Database, "MoveMessagesToSentFolder"))
            {
                // A folder PK of zero or less means the folder failed the check. The method
                // returns false before the batch runs.
                if (folderQuery.ExecuteInt(false) <= 0)
                {
                    return false;
                }

                // Execute returns the total number of affected rows across all queued queries.
                int recordsAffectedCount = batch.Execute(null);
                if (recordsAffectedCount > 0)
                {
                    session.Commit();
                }

                return recordsAffectedCount > 0;
            }
        }

        /// <summary>
        /// Looks for an already stored copy of a server message. It matches the UID and account and
        /// requires the parameters PK to be among this user's item ids in the message's folder.
        /// SaveMessage treats a result of zero or less as "not stored".
        /// </summary>
        protected int CheckMessageExist(MailMessage message, int userId)
        {
            SelectQueryBuilder subSelect =
                SelectQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
                    .AddField(MailMessageUserParams.ItemID)
                    .WithTerm(MailMessageUserParams.FolderID, OperationType.Equal, message.FolderId)
                    .WithTerm(MailMessageUserParams.UserID, OperationType.Equal, userId);

            return SelectQueryBuilder
                .Create(SystemTables.MailMessageParameters, "mmp", Database)
                .WithTerm("mmp", MailMessageParameters.UID, OperationType.Equal, message.Uid)
                .WithTerm("mmp", MailMessageParameters.AccountID, OperationType.Equal, message.AccountId)
                .WithOneOfTerm("mmp", MailMessageParameters.PK, subSelect)
                .AddField("mmp", MailMessageParameters.PK, true)
                .ExecuteInt(true);
        }

        /// <summary>
        /// Prepares a new MailItems insert. A missing key, Guid, thread Guid or received date is
        /// filled in first. For example, a message whose Guid is empty gets a fresh Guid G, and
        /// since its ThreadGuid is also empty it becomes G, so the message starts its own thread.
        /// </summary>
        protected BatchQuery BuildNewMessageQuery(MailItem item, Batch batch)
        {
            // A key object is created when none exists, because the Guid and later the identity
            // are read through it.
            item.Key = item.Key ?? new GuidKey();

            if (item.Key.Guid == Guid.Empty)
            {
                item.Key.Guid = Guid.NewGuid();
            }

            if (item.ThreadGuid == Guid.Empty)
            {
                item.ThreadGuid = item.Key.Guid;
            }

            if (!item.ReceivedDate.HasValue)
            {
                // SaveMessage later reads ReceivedDate.Value for the per-user row, which works
                // because the value is set here.
                item.ReceivedDate = DateTime.Now;
            }

            InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.MailItems, Database);
            insertQuery.SetFieldValue(MailItems.Guid, insertQuery.Escape(item.Key.Guid));
            insertQuery.SetFieldValue(MailItems.Type, (int)item.Type);

            SetItemFieldValues(item, insertQuery);

            // The identity is returned so that queries added with AddIdentityDependentQuery get
            // the new item id.
            insertQuery.ReturnIdentity = true;

            BatchQuery q = batch.AddQuery(insertQuery);
            
            // Attaches the item's key to the batch query. SaveMessage reads userItemKey.Key.Id the
            // same way after the batch executes.
            q.Key = item.Key;

            return q;
        }

        /// <summary>
        /// Saves a message for userId. Messages with Uid &gt; 0 come from a mail account: they are
        /// looked up by UID and stored only when absent. Other messages are inserted or updated by
        /// key. An incoming flag of true stores the user's copy as received. A folder id of zero or
        /// less returns a result without writing anything.
        /// </summary>
        public MessageSaveResult SaveMessage(MailMessage message, int userId, bool incoming)
        {
            if (message.FolderId <= 0)
            {
                return new MessageSaveResult(message);
            }

            int messageId;
            if (message.Uid > 0)
            {
                // The account row must exist before a UID lookup is attempted, otherwise
                // AccountNotFoundException is thrown.
                if (!ExistsTableRow(message.AccountId, SystemTables.MailAccounts, MailAccounts.PK, MailAccounts.PK))
                {
                    throw new AccountsGateway.AccountNotFoundException();
                }

                messageId = CheckMessageExist(message, userId);
            }
            else
            {
                bool isNew;
                bool modified;
                // Only isNew is read here. The modified flag from CheckItem is not used by this
                // overload.
                CheckItem(out isNew, out modified, message);

                // The insert branch below is chosen only by messageId <= 0, so for local items the
                // key id decides between insert and update.
                messageId = message.Key.Id;
                if (!isNew)
                {
                    messageId = message.Key.Id;
                }
            }

            Batch batch = new Batch(Database);
            BatchQuery itemKey = null;
            BatchQuery userItemKey = null;

            // Insert path: the item, the parameters row and the user's row are queued as one chain
            // that depends on the new item identity.
            if (messageId <= 0)
            {
                itemKey = BuildNewMessageQuery(message, batch);

                InsertQueryBuilder parametersQuery = InsertQueryBuilder.Create(SystemTables.MailMessageParameters, Database);
                // Addresses are stored serialized in the Users column, or as an empty string when
                // the message has none.
                parametersQuery.SetFieldValue(MailMessageParameters.Users,
                    parametersQuery.Escape(message.Addresses == null ? string.Empty : message.Addresses.Serialize()));
                parametersQuery.SetFieldValue(MailMessageParameters.UID, parametersQuery.Escape(message.Uid));
                parametersQuery.SetFieldValue(MailMessageParameters.AccountID, parametersQuery.Escape(message.AccountId));
                // The parameters row takes the new item id as its own PK, so both rows share one
                // id.
                itemKey.AddIdentityDependentQuery(parametersQuery, MailMessageParameters.PK);

                InsertQueryBuilder userQuery = InsertQueryBuilder.Create(SystemTables.MailMessageUserParams, Database);
                // The identity of the user row is returned so that result.UserItemId can be filled
                // after execution.
                userQuery.ReturnIdentity = true;
                userQuery.SetFieldValue(MailMessageUserParams.UserID, userId);
                // IsSender 0 marks the user's copy as received and 1 as sent.
                // BuildSelectMessageIdsQuery filters on the same values.
                userQuery.SetFieldValue(MailMessageUserParams.IsSender, incoming ? 0 : 1);
                userQuery.SetFieldValue(MailMessageUserParams.FolderID, message.FolderId);
                userQuery.SetFieldValue(MailMessageUserParams.ReceivedDate, userQuery.Escape(message.ReceivedDate.Value));
                // When there is no read date, the database null literal is stored, which marks the
                // message as unread.
                userQuery.SetFieldValue(MailMessageUserParams.ReadDate, message.ReadDate.HasValue ? (string)userQuery.Escape(message.ReadDate.Value) : Database.ValuesManager.NullValueString);
                userItemKey = itemKey.AddIdentityDependentQuery(userQuery, MailMessageUserParams.ItemID);
		    }
		    else
		    {
		        // A server message that is already stored is returned untouched. For example, a
		        // second sync of UID 42 in the same folder writes nothing.
		        if (message.Uid > 0)
		        {
		            return new MessageSaveResult(message);
		        }

				// From here on, the existing message is updated in place and its address and
				// attachment rows are rebuilt.
				BuildUpdateItemQuery(message, batch);

		        if (message.Addresses != null)
		        {
		            UpdateQueryBuilder parametersQuery =
		                UpdateQueryBuilder.Create(SystemTables.MailMessageParameters, Database)
		                    .UpdateWithRowLock();
		            parametersQuery.SetFieldValue(MailMessageParameters.Users, parametersQuery.Escape(message.Addresses == null ? string.Empty : message.Addresses.Serialize()));
		            parametersQuery.SetFieldValue(MailMessageParameters.UID, parametersQuery.Escape(message.Uid));
		            parametersQuery.SetFieldValue(MailMessageParameters.AccountID, parametersQuery.Escape(message.AccountId));
		            parametersQuery.Where.AddTerm(MailMessageParameters.PK, OperationType.Equal, message.Key.Id);
		            batch.AddQuery(parametersQuery);
		        }

			    // Moves this user's row for the message into message.FolderId, matched by item id
			    // and user id.
			    UpdateQueryBuilder userQuery =
			        UpdateQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
					    .UpdateWithRowLock();
			    userQuery.SetFieldValue(MailMessageUserParams.FolderID, message.FolderId);
			    userQuery.Where.AddTerm(MailMessageUserParams.ItemID, OperationType.Equal, messageId);
			    userQuery.Where.AddTerm(MailMessageUserParams.UserID, OperationType.Equal, userId);
			    batch.AddQuery(userQuery);

                // Existing address and attachment rows are deleted in the batch before the inserts
                // queued below, so the stored set ends up equal to the current one.
                DeleteQueryBuilder deleteUsersQuery =
                    DeleteQueryBuilder.Create(SystemTables.MailMessageUsers, Database)
                        .DeleteWithRowLock();
                deleteUsersQuery.Where.AddTerm(MailMessageUsers.ItemID, OperationType.Equal, message.Key.Id);
                batch.AddQuery(deleteUsersQuery);
                
                DeleteQueryBuilder deleteAttachmentsQuery =
                    DeleteQueryBuilder.Create(SystemTables.MailAttachments, Database)
                        .DeleteWithRowLock();
                deleteAttachmentsQuery.Where.AddTerm(MailAttachments.ItemID, OperationType.Equal, message.Key.Id);
                batch.AddQuery(deleteAttachmentsQuery);
		    }

            // Tracks whether a From address has been seen, so that a second one can be rejected.
            bool sender = false;
		    if (message.Addresses != null)
		    {
		        foreach (MailAddress item in message.Addresses)
		        {
		            // ReplyTo addresses get no MailMessageUsers row. They remain only in the
		            // serialized Users column.
		            if (item.Type != MessageAddressType.ReplyTo)
		            {
		                switch (item.Type)
		                {
		                    case MessageAddressType.From:
		                        if (sender)
		                        {
		                            throw new NotOneFromAddressException();
		                        }

		                        sender = true;
		                        break;

		                    case MessageAddressType.To:
		                        break;
		                }

		                InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.MailMessageUsers, Database);
		                // The name is escaped with a length argument of 255.
		                insertQuery.SetFieldValue(MailMessageUsers.Name, insertQuery.Escape(item.Name, 255));
		                insertQuery.SetFieldValue(MailMessageUsers.UserID, item.UserId);
		                insertQuery.SetFieldValue(MailMessageUsers.Type, (int) item.Type);
		                 
		                // itemKey is set only on the insert path. There the ItemID comes from the
		                // new identity; otherwise the existing key id is written directly.
		                if (itemKey != null)
		                {
		                    itemKey.AddIdentityDependentQuery(insertQuery, MailMessageUsers.ItemID);
		                }
		                else
		                {
		                    insertQuery.SetFieldValue(MailMessageUsers.ItemID, message.Key.Id);
                            batch.AddQuery(insertQuery);
		                }
		            }
		        }
		    }

            // Returns temporary files for the attachments, which are handled after the batch has
            // run. The second argument marks the message as new.
            List<TemporaryFile> readOnlyFiles = BuildAddAttachmentQueries(message, messageId <= 0, batch, itemKey, !IsFilesDataOnDisk);

            MessageSaveResult result = new MessageSaveResult(message);

            // Runs every queued query. If a query throws, the receive queue and the attachment
            // file handling below do not run.
            batch.Execute("SaveNewMessage");

            // userItemKey exists only when a new user row was inserted, so UserItemId stays unset
            // for updates.
            if (userItemKey != null)
            {
                result.UserItemId = userItemKey.Key.Id;
            }

            if (messageId <= 0)
            {
                // Only newly inserted messages that carry a SentDate are queued. The saving user
                // is added to the account's access users once if not already present.
                if (message.SentDate.HasValue)
                {
                    List<int> accessUsers = AccountsGateway.GetAccountAccessUsers(Database, message.AccountId);
                    if (!accessUsers.Contains(userId))
                    {
                        accessUsers.Add(userId);
                    }

                    MailServerService.QueueReceiveMessage(message, accessUsers);
                }
            }

            // When attachment data is kept on disk, file attachments are written to
            // FilesDataFolder from the temporary paths. Otherwise the temporary files are only
            // disposed.
            if (readOnlyFiles != null)
            {
                if (IsFilesDataOnDisk)
                {
                    if (message.Attachments != null)
                    {
                        SaveFileAttchmentsOnDisk(message.Attachments.OfType<FileAttachment>().ToArray(), FilesDataFolder, readOnlyFiles.Select(x => x.FullPath));
                    }
                }
                else
                {
                    readOnlyFiles.ForEach(x => x.Dispose());
                }
            }

            return result;
        }

        /// <summary>
        /// Saves a message composed by ownerId. A SentDate forces the Sent Items folder and, after
        /// saving, queues the message for sending. When CheckItem reports modified, only the
        /// attachment count and attachment queries are batched. Otherwise the item, parameters,
        /// owner row and address rows are written and the From and To rules are enforced.
        /// </summary>
        public MessageSaveResult SaveMessage(MailMessage message, int ownerId)
        {
            bool isNew;
            bool modified;
            CheckItem(out isNew, out modified, message);

            if (message.SentDate.HasValue)
            {
                // Any folder supplied by the caller is overridden for sent messages.
                message.FolderId = MailCache.Folders[MailFolderKinds.SentItems];
            }

            Batch batch = new Batch(Database);
            BatchQuery itemKey = null;
		    BatchQuery userItemKey = null;

            if (!modified)
            {
                if (isNew)
                {
                    // The list is created so that attachments found for ParentId can be appended
                    // to it.
                    if (message.Attachments == null)
                    {
                        message.Attachments = new List<Attachment>();
                    }

                    // Non-administrators, and administrators when AccessRightsChecksAdmins is set,
                    // get the attachments returned for message.ParentId appended before saving.
                    if (!Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
                    {
                        List<ObjectAttachment> objectAttachment = GetInaccessibleObjectAttachments(message.ParentId);
                        message.Attachments.AddRange(objectAttachment);
                    }

                    // записываем письмо в базу
                    itemKey = BuildAddItemQuery(message, batch);

                    // Drafts is the default folder. It is set after the item query is built, and
                    // only the owner row below uses it.
                    if (message.FolderId <= 0)
                    {
                        message.FolderId = MailCache.Folders[MailFolderKinds.Drafts];
                    }

                    // Unlike the account-based overload, this parameters row gets no UID or
                    // AccountID.
                    InsertQueryBuilder parametersQuery = InsertQueryBuilder.Create(SystemTables.MailMessageParameters, Database);
                    parametersQuery.SetFieldValue(MailMessageParameters.Users, parametersQuery.Escape(message.Addresses == null ? string.Empty : message.Addresses.Serialize()));
                    itemKey.AddIdentityDependentQuery(parametersQuery, MailMessageParameters.PK);

                    InsertQueryBuilder userQuery = InsertQueryBuilder.Create(SystemTables.MailMessageUserParams, Database);
                    userQuery.ReturnIdentity = true;
                    userQuery.SetFieldValue(MailMessageUserParams.UserID, ownerId);
                    // The owner's copy is always stored with IsSender 1, marking it as sent.
                    userQuery.SetFieldValue(MailMessageUserParams.IsSender, 1);
                    userQuery.SetFieldValue(MailMessageUserParams.FolderID, message.FolderId);
                    userQuery.SetFieldValue(MailMessageUserParams.ReceivedDate, userQuery.Escape(message.ReceivedDate.Value));
                    userQuery.SetFieldValue(MailMessageUserParams.ReadDate, message.ReadDate.HasValue ? (string)userQuery.Escape(message.ReadDate.Value) : Database.ValuesManager.NullValueString);
                    userItemKey = itemKey.AddIdentityDependentQuery(userQuery, MailMessageUserParams.ItemID);
                }
                else
                {
                    BuildUpdateItemQuery(message, batch);

                    if (message.Addresses != null)
                    {
                        UpdateQueryBuilder query =
                            UpdateQueryBuilder.Create(SystemTables.MailMessageParameters, Database)
                                .UpdateWithRowLock();
                        // Addresses is known to be non-null here, so it is serialized without the
                        // empty-string fallback.
                        query.SetFieldValue(MailMessageParameters.Users, query.Escape(message.Addresses.Serialize()));
                         
                        query.Where.AddTerm(MailMessageParameters.PK, OperationType.Equal, message.Key.Id);

                        batch.AddQuery(query);
                    }

                    // The owner row is moved, by its own PK, only when it is being sent and the
                    // caller supplied UserItemId.
                    if (message.SentDate.HasValue && message.UserItemId > 0)
                    {
                        UpdateQueryBuilder query =
                            UpdateQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
                                .UpdateWithRowLock();
                        query.SetFieldValue(MailMessageUserParams.FolderID, message.FolderId);

                        query.Where.AddTerm(MailMessageUserParams.PK, OperationType.Equal, message.UserItemId);

                        batch.AddQuery(query);
                    }

                    DeleteQueryBuilder deleteQuery =
                        DeleteQueryBuilder.Create(SystemTables.MailMessageUsers, Database)
                            .DeleteWithRowLock();

                    deleteQuery.Where.AddTerm(MailMessageUsers.ItemID, OperationType.Equal, message.Key.Id);

                    batch.AddQuery(deleteQuery);

                    DeleteQueryBuilder deleteQuery2 =
                    DeleteQueryBuilder.Create(SystemTables.MailAttachments, Database)
                        .DeleteWithRowLock();

                    deleteQuery2.Where.AddTerm(MailAttachments.ItemID, OperationType.Equal, message.Key.Id);
                    batch.AddQuery(deleteQuery2);
                }

                // Redirect targets are appended to Addresses here, so the loop below stores rows
                // for them. The serialized Users value was already computed above, so it does not
                // include them.
                CheckRules(message);

                // Only To addresses set receiver. Copy addresses do not satisfy the recipient
                // check.
                bool receiver = false;
                bool sender = false;
                if (message.Addresses != null)
                {
                    foreach (MailAddress item in message.Addresses)
                    {
                        if (item.Type != MessageAddressType.ReplyTo)
                        {
                            switch (item.Type)
                            {
                                case MessageAddressType.From:
                                    if (sender)
                                        throw new NotOneFromAddressException();

                                    sender = true;
                                    break;

                                case MessageAddressType.To:
                                    receiver = true;
                                    break;
                            }

                            InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.MailMessageUsers, Database);
                            insertQuery.SetFieldValue(MailMessageUsers.Name, insertQuery.Escape(item.Name, 255));
                            insertQuery.SetFieldValue(MailMessageUsers.UserID, item.UserId);
                            insertQuery.SetFieldValue(MailMessageUsers.Type, (int)item.Type);
                       

                            // On the new-item path itemKey is set, so the address row gets the
                            // item id when the batch runs.
                            if (isNew)
                            {
                                itemKey.AddIdentityDependentQuery(insertQuery, MailMessageUsers.ItemID);
                            }
                            else
                            {
                                insertQuery.SetFieldValue(MailMessageUsers.ItemID, message.Key.Id);
                                batch.AddQuery(insertQuery);
                            }
                        }
                    }
                }

                // Both checks run before the batch executes, so a rejected message leaves the
                // database unchanged.
                if (!sender)
                {
                    throw new FromAddressNotFoundException();
                }

                // A draft without SentDate may have no To address. Sending requires at least one.
                if (!receiver)
                {
                    {
                        if (message.SentDate.HasValue)
                        {
                            throw new NoAddressForSendException(); 
                        }
                    }
                }
            }
            else
            {
                // A modified item skips every address, folder and rule step. Only its attachment
                // count is refreshed.
                BuildUpdateAttachmentCountQuery(message, batch);
            }

            List<TemporaryFile> readOnlyFiles = BuildAddAttachmentQueries(message, isNew, batch, itemKey, !IsFilesDataOnDisk);

            // Executes all queued queries. Exceptions from it skip the send queue and the file
            // handling.
            batch.Execute(nameof(SaveMessage));

            MessageSaveResult result = new MessageSaveResult(message);

		    if (userItemKey != null)
		    {
		        result.UserItemId = userItemKey.Key.Id;
		    }

            if (!modified)
            {
                if (message.SentDate.HasValue)
                {
                    // Reaching here unmodified means a From address was found, so Addresses is
                    // non-null. Recipients are all non-From addresses with UserId > 0; for example
                    // From(1), To(5), Copy(7) and To(0) yield [5, 7].
                    List<int> ids = new List<int>(message.Addresses.Where(a => a.Type != MessageAddressType.From && a.UserId > 0).Select(o => o.UserId));
                    MailServerService.QueueSendMessage(message, AccountsGateway.GetDOCsAccessUsers(Database, ids, false), Database);
                }
            }

            if (readOnlyFiles != null)
            {
                if (IsFilesDataOnDisk)
                {
                    if (message.Attachments != null)
                    {
                        SaveFileAttchmentsOnDisk(message.Attachments.OfType<FileAttachment>().ToArray(), FilesDataFolder, readOnlyFiles.Select(x => x.FullPath));
                    }
                }
                else
                {
                    readOnlyFiles.ForEach(x => x.Dispose());
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the active Redirect rules of each internal To or Copy recipient to the message.
        /// For each rule that MatchRule accepts, the redirect addresses with UserId &gt; 0 are
        /// appended to message.Addresses.
        /// </summary>
        private void CheckRules(MailMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Null or empty addresses leave the message unchanged.
            if (message.Addresses.IsNullOrEmpty())
            {
                return;
            }

            List<MailAddress> usersAddresses = new List<MailAddress>();
            List<MailAddress> addresses = new List<MailAddress>();
            // Targets are collected in lists and appended after this loop, because the loop is
            // still enumerating message.Addresses.
            foreach (MailAddress messageAddress in message.Addresses)
            {
                if (messageAddress.Type == MessageAddressType.Copy || messageAddress.Type == MessageAddressType.To)
                {
                    if (messageAddress.UserId > 0)
                    {
                        List<MailRule> rules = AccountsGateway.GetRules(Database, null, messageAddress.UserId);
                        if (rules != null && rules.Count > 0)
                        {
                            // Rules are tried in PriorityIndex order, and every matching rule
                            // contributes its targets.
                            foreach (MailRule rule in rules.Where(r => r.RuleType == MailRuleType.Redirect && r.IsActive).OrderBy(r => r.PriorityIndex))
                            {
                                if (rule.Actions != null && rule.Actions.Length > 0)
                                {
                                    if (MailServerService.MatchRule(message, rule))
                                    {
                                        foreach (RedirectMailAction action in rule.Actions.OfType<RedirectMailAction>())
                                        {
                                            if (action.Addresses != null && action.Addresses.Count > 0)
                                            {
                                                foreach (MailAddress address in action.Addresses)
                                                {
                                                    if (address.UserId > 0)
                                                    {
                                                        // A target with the same Name and UserId is
                                                        // collected once, even when several rules or
                                                        // recipients produce it.
                                                        if (usersAddresses.FirstOrDefault(a => a.Name == address.Name && a.UserId == address.UserId) == null)
                                                        {
                                                            usersAddresses.Add(address);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (addresses.FirstOrDefault(a => a.Name == address.Name) == null)
                                                        {
                                                            addresses.Add(address);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            message.Addresses.AddRange(usersAddresses);
        }

        /// <summary>
        /// Syncs one folder's read state with the server's list of unread UIDs. Rows in the folder
        /// whose UID is in the list get a null ReadDate. All other rows in the folder get the
        /// current time as ReadDate. When rows change, the folder counts are reloaded.
        /// </summary>
        public bool SyncMessagesReadState(int folderId, List<int> unreadUids, int userId, out int messageCount, out int unreadMessageCount)
        {
            messageCount = 0;
            unreadMessageCount = 0;

            // A negative folder or an empty unread list returns false, and both counts stay 0.
            if (folderId < 0 || unreadUids == null || unreadUids.Count == 0)
            {
                return false;
            }

            Batch batch = new Batch(Database);

            // Subquery of per-user row PKs in the folder whose message UID is in unreadUids. It
            // has no user filter; the update applies the userId filter.
            SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(SystemTables.MailMessageUserParams, "mup", Database);
            selectQuery.AddJoin(SystemTables.MailMessageParameters, "mmp").On.AddTerm("mup", MailMessageUserParams.ItemID, OperationType.Equal, "mmp", MailMessageParameters.PK);
            selectQuery.AddField("mup", MailMessageUserParams.PK, true);
            selectQuery.Where.AddTerm("mup", MailMessageUserParams.FolderID, OperationType.Equal, folderId);
            selectQuery.Where.AddOneOfTerm("mmp", MailMessageParameters.UID, unreadUids);

            SelectQueryBuilder selectQuery2 = SelectQueryBuilder.Create(SystemTables.MailMessageUserParams, "mup", Database);
            selectQuery2.AddJoin(SystemTables.MailMessageParameters, "mmp").On.AddTerm("mup", MailMessageUserParams.ItemID, OperationType.Equal, "mmp", MailMessageParameters.PK);
            selectQuery2.AddField("mup", MailMessageUserParams.PK, true);
            selectQuery2.Where.AddTerm("mup", MailMessageUserParams.FolderID, OperationType.Equal, folderId);
            // Setting Not inverts the one-of term, so this subquery picks the rows in the folder
            // whose UID is not in the list.
            selectQuery2.Where.AddOneOfTerm("mmp", MailMessageParameters.UID, unreadUids).Not = true;

            UpdateQueryBuilder updateQuery =
                UpdateQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
                    .UpdateWithRowLock();
            updateQuery.SetFieldValue(MailMessageUserParams.ReadDate, Database.ValuesManager.NullValueString);
            updateQuery.Where.AddTerm(MailMessageUserParams.UserID, OperationType.Equal, userId);
            updateQuery.Where.AddOneOfTerm(MailMessageUserParams.PK, selectQuery);

            batch.AddQuery(updateQuery);

            UpdateQueryBuilder updateQuery2 =
                UpdateQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
                    .UpdateWithRowLock();
            // This update does not check the current ReadDate, so rows that are already read get
            // the current time again on each sync.
            updateQuery2.SetFieldValue(MailMessageUserParams.ReadDate, updateQuery2.Escape(DateTime.Now));
            updateQuery2.Where.AddTerm(MailMessageUserParams.UserID, OperationType.Equal, userId);
            updateQuery2.Where.AddOneOfTerm(MailMessageUserParams.PK, selectQuery2);

            batch.AddQuery(updateQuery2);

            // The counts are filled only when the batch changed rows. Otherwise false is returned
            // and both counts stay 0.
            if (batch.Execute(nameof(SyncMessagesReadState)) > 0)
            {
                AccountsGateway gateway = new AccountsGateway(this);
                return gateway.GetFolderMessageCount(folderId, userId, out messageCount, out unreadMessageCount);
            }

            return false;
		}

		/// <summary>
		/// Reconciles a folder with the UIDs the server still holds. Items whose UID is missing
		/// from actualUids are deleted, and so are duplicate rows for the same UID. UIDs the server
		/// has but the folder lacks are reported in notLoadedUid. Example: stored rows 1→100,
		/// 2→101, 2→102 and 3→103 with actual [1, 4] delete items 102, 101 and 103, and give
		/// deletedUid [2, 3] and notLoadedUid [4].
		/// </summary>
		public void DeleteUnusedMessages(int folderId, List<int> actualUids, out List<int> notLoadedUid, out List<int> deletedUid)
		{
            notLoadedUid = null;
            deletedUid = null;

		    // A negative folder leaves both out lists null. Folder 0 is accepted.
		    if (folderId < 0)
		    {
		        return;
		    }

            notLoadedUid = new List<int>();
		    deletedUid = new List<int>();

            Batch batch = new Batch(Database);

			// Reads the UID and item id of every row in the folder, for all users.
			SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(SystemTables.MailMessageUserParams, "mup", Database);
			selectQuery.AddJoin(SystemTables.MailMessageParameters, "mmp").On.AddTerm("mup", MailMessageUserParams.ItemID, OperationType.Equal, "mmp", MailMessageParameters.PK);
			selectQuery.AddField("mmp", MailMessageParameters.UID, true);
			selectQuery.AddField("mmp", MailMessageParameters.PK, true);
			selectQuery.Where.AddTerm("mup", MailMessageUserParams.FolderID, OperationType.Equal, folderId);

		    List<Tuple<int, int>> notInUid = new List<Tuple<int, int>>();
		    Dictionary<int, int> uidMessageInfos = new Dictionary<int, int>();
            using (new DatabaseSession(Database))
            using (DbDataReader reader = selectQuery.ExecuteReader())
            {
                while (reader.Read())
                {
		            int uid = reader.GetInt32(0);
		            int dataId = reader.GetInt32(1);
		            // The first row seen for a UID is kept as its message. Later rows with the
		            // same UID are queued for deletion.
		            if (!uidMessageInfos.ContainsKey(uid))
		            {
		                uidMessageInfos.Add(uid, dataId);
		            }
		            else
		            {
		                notInUid.Add(new Tuple<int, int>(uid, dataId));
		            }
                }
            }

            // A null list and an empty list are treated alike: every stored UID in the folder is
            // then deleted.
            HashSet<int> actualUidsSet = actualUids == null || actualUids.Count == 0
                ? null
                : new HashSet<int>(actualUids);

            List<int> ids = new List<int>();
		    foreach (Tuple<int, int> tuple in notInUid)
		    {
		        ids.Add(tuple.Item2);
		    }

            if (actualUidsSet == null)
		    {
                deletedUid.AddRange(uidMessageInfos.Select(o => o.Key));
                ids.AddRange(uidMessageInfos.Select(o => o.Value));
		    }
		    else
		    {
                foreach (KeyValuePair<int, int> pair in uidMessageInfos)
                {
                    if (!actualUidsSet.Contains(pair.Key))
                    {
                        deletedUid.Add(pair.Key);
                        ids.Add(pair.Value);
                    }
                }
		    }


            // Item ids are deleted in chunks of 500 so that each IN list stays bounded.
            if (ids.Count > 0)
            {
                foreach (IReadOnlyList<int> readOnlyList in ids.SplitBySegments(500))
                {
                    DeleteQueryBuilder delete =
                        DeleteQueryBuilder.Create(SystemTables.MailItems, Database)
                            .DeleteWithRowLock()
                            .WithOneOfTerm(MailItems.PK, readOnlyList);

                    batch.AddQuery(delete);
                }
            }

            // notLoadedUid is filled only when the server sent UIDs.
            if (actualUidsSet != null)
            {
                if (actualUids == null)
                {
                    throw new InvalidOperationException(nameof(actualUids));
                }
                
                foreach (int actualId in actualUids)
                {
                    if (!uidMessageInfos.ContainsKey(actualId))
                    {
                        notLoadedUid.Add(actualId);
                    }
                }
            }

            // The batch is executed even when no delete was queued.
            batch.Execute(nameof(DeleteUnusedMessages));
        }

        /// <summary>
        /// Deletes per-user copies, given by their MailMessageUserParams PKs, for userId. Unless
        /// forceDelete is set, only copies currently in Deleted Items are affected. The user's
        /// matching address rows are flagged Deleted, and a background cleanup is queued when
        /// anything changed. Returns true when rows were affected.
        /// </summary>
        public bool DeleteMessages(List<int> userMessageIds, int userId, bool forceDelete = false)
        {
            Batch batch = new Batch(Database);

            // A folder id of 0 turns off the folder filters in both the subqueries and the delete.
            int deletedMessagesFolderId = forceDelete ? 0 : MailCache.Folders[MailFolderKinds.DeletedItems];

            foreach (IReadOnlyList<int> readOnlyList in userMessageIds.SplitBySegments(500))
            {
                UpdateQueryBuilder update =
                    UpdateQueryBuilder.Create(SystemTables.MailMessageUsers, Database)
                        .UpdateWithRowLock();
                // The cleanup reads this Deleted flag. Once every non-evretro's rows for a
                // message are flagged, the message counts as unused and is removed in the
                // background.
                update.SetFieldValue(MailMessageUsers.Deleted, 1);
                update.Where.AddTerm(MailMessageUsers.UserID, OperationType.Equal, userId);

                TermBlock termBlock = update.Where.AddBlockInversed("");
                // termBlock2 pairs address rows of Type 0 with the user's sent copies (IsSender
                // 1). termBlock3 pairs all other address types with the received copies.
                TermBlock termBlock2 = termBlock.AddBlockInversed("");

                termBlock2.AddTerm(MailMessageUsers.Type, OperationType.Equal, 0);
                termBlock2.AddOneOfTerm(MailMessageUsers.ItemID, BuildSelectMessageIdsQuery(readOnlyList, true, deletedMessagesFolderId, userId));

                TermBlock termBlock3 = termBlock.AddBlockInversed("");
                termBlock3.AddTerm(MailMessageUsers.Type, OperationType.NotEqual, 0);
                termBlock3.AddOneOfTerm(MailMessageUsers.ItemID, BuildSelectMessageIdsQuery(readOnlyList, false, deletedMessagesFolderId, userId));

                batch.AddQuery(update);

                DeleteQueryBuilder deleteQuery =
                    DeleteQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
                        .DeleteWithRowLock();
                // Only rows owned by userId are deleted, so ids belonging to other users are
                // ignored.
                deleteQuery.Where.AddOneOfTerm(MailMessageUserParams.PK, readOnlyList);
                deleteQuery.Where.AddTerm(MailMessageUserParams.UserID, OperationType.Equal, userId);

                if (deletedMessagesFolderId > 0)
                {
                    deleteQuery.Where.AddTerm(MailMessageUserParams.FolderID, OperationType.Equal, deletedMessagesFolderId);
                }

                batch.AddQuery(deleteQuery);
            }

            if (batch.Execute(nameof(DeleteMessages)) > 0)
            {
                // The cleanup runs on a cloned gateway, and this call returns before it finishes.
                QueueDeleteUnusedMessages(Database, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a subquery of item ids for the given per-user rows of userId, limited to sent or
        /// received copies by IsSender. A positive folderId also limits the rows to that folder.
        /// </summary>
        private SelectQueryBuilder BuildSelectMessageIdsQuery(IReadOnlyCollection<int> userMessageIds, bool sender, int folderId, int userId)
        {
            SelectQueryBuilder selectQuery =
                SelectQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
                    .AddField(MailMessageUserParams.ItemID)
                    .WithOneOfTerm(MailMessageUserParams.PK, userMessageIds)
                    .WithTerm(MailMessageUserParams.UserID, OperationType.Equal, userId)
                    .WithTerm(MailMessageUserParams.IsSender, OperationType.Equal, sender ? 1 : 0);

            if (folderId > 0)
            {
                selectQuery.WithTerm(MailMessageUserParams.FolderID, OperationType.Equal, folderId);
            }

            return selectQuery;
        }

        /// <summary>
        /// Moves the user's rows into folderId in chunks of 500. Rows already in the folder are
        /// skipped, so the result counts only real moves; for example 3 ids with one already there
        /// give 2. Returns -1 when the folder is neither the user's own nor shared with UserID 0.
        /// </summary>
        public int MoveMessages(List<int> userMessageIds, int folderId, int userId)
        {
            Batch batch = new Batch(Database);

            foreach (IReadOnlyList<int> readOnlyList in userMessageIds.SplitBySegments(500))
            {
                UpdateQueryBuilder update =
                    UpdateQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
                        .UpdateWithRowLock();
                update.SetFieldValue(MailMessageUserParams.FolderID, folderId);
                update.Where.AddTerm(MailMessageUserParams.UserID, OperationType.Equal, userId);
                update.Where.AddTerm(MailMessageUserParams.FolderID, OperationType.NotEqual, folderId);
                update.Where.AddOneOfTerm(MailMessageUserParams.PK, readOnlyList);

                batch.AddQuery(update);
            }

            SelectQueryBuilder folderQuery =
                SelectQueryBuilder.Create(SystemTables.MailFolders, Database)
                    .AddField(MailFolders.PK)
                    .WithTerm(MailFolders.PK, OperationType.Equal, folderId)
                    .WithOneOfTerm(MailFolders.UserID, new [] {0, userId});

            // The folder check and the batch share one session, and it is committed only when rows
            // changed.
            using (DatabaseSession session = new DatabaseSession(Database, nameof(MoveMessages)))
            {
                if (folderQuery.ExecuteInt(false) <= 0)
                {
                    return -1;
                }

                int recordsAffectedCount = batch.Execute(null);
                if (recordsAffectedCount > 0)
                {
                    session.Commit();
                }

                return recordsAffectedCount;
            }
            
        }
        /// <summary>
        /// Sets a read date on the user's rows, or clears it when readDate is null, and returns the
        /// affected row count. Only rows whose read state actually changes are updated; for
        /// example, marking 5 ids as read when 2 are already read changes 3 rows.
        /// </summary>
        public int SetReadDate(List<int> userMessageIds, DateTime? readDate, int ownerId)
        {
            Batch batch = new Batch(Database);

            // Setting a date targets rows whose ReadDate is null. Clearing it targets rows whose
            // ReadDate is not null.
            OperationType compareType = readDate.HasValue ? OperationType.Is : OperationType.IsNot;

            foreach (IReadOnlyList<int> readOnlyList in userMessageIds.SplitBySegments(500))
            {
                UpdateQueryBuilder update =
                    UpdateQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
                        .UpdateWithRowLock();
                update.SetFieldValue(MailMessageUserParams.ReadDate, readDate.HasValue ? (string)update.Escape(readDate.Value) : Database.ValuesManager.NullValueString);
                update.Where.AddTerm(MailMessageUserParams.UserID, OperationType.Equal, ownerId);
                update.Where.AddOneOfTerm(MailMessageUserParams.PK, readOnlyList);
                update.Where.AddTerm(MailMessageUserParams.ReadDate, compareType, Database.ValuesManager.NullValueString);

                batch.AddQuery(update);
            }

            return batch.Execute(nameof(SetReadDate));
        }

        /// <summary>
        /// Supplies the base class's user-item query by delegating to
        /// BuildSelectUserMessageIdsQuery.
        /// </summary>
        protected override SelectQueryBuilder BuildSelectUserItemIdsQuery(int userId)
        {
            return BuildSelectUserMessageIdsQuery(userId);
        }

        #region unused messages

        /// <summary>
        /// Runs the unused-message cleanup on the thread pool with a clone of the gateway, so the
        /// caller's gateway is not shared with the worker. The method returns at once.
        /// </summary>
        public static void QueueDeleteUnusedMessages(DatabaseGateway database, bool deleteUnusedAttachments = false)
        {
            ThreadPool.QueueUserWorkItem(
                x =>
                {
                    DatabaseGateway gateway = (DatabaseGateway) x;
                    try
                    {
                        DeleteUnusedMessages(gateway);

                        if (deleteUnusedAttachments)
                        {
                            DeleteUnusedAttachments(gateway);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Failures are logged and not rethrown, so the caller never sees them. The
                        // finally block disposes the clone in every case.
                        Fault.LogError(exception);
                    }
                    finally
                    {
                        gateway.Dispose();
                    }
                },
                database.Clone());
        }

        /// <summary>
        /// Deletes mail items that no non-evretro still holds and that no message attachment
        /// refers to.
        /// </summary>
        public static void DeleteUnusedMessages(DatabaseGateway database)
        {
            // Builds one nested query for the cleanup and runs it as a single DELETE, committed in
            // its own session.
            MailServerLogger.NLog.Info("MessagesGateway.DeleteUnusedMessages START");
            SelectQueryBuilder messagesInUseSelect = BuildMessagesInUseSelectQuery(database);
            SelectQueryBuilder messagesAsAttachmentsSelect = BuildMessagesAsAttachmentsSelectQuery(database);

            SelectQueryBuilder messagesToDeleteSelect = BuildMessagesToDeleteSelectQuery(database, messagesInUseSelect, messagesAsAttachmentsSelect);
            
            DeleteQueryBuilder deleteQuery = BuildDeleteUnusedMessagesQuery(database, messagesToDeleteSelect);
            // CommandTimeout is raised to 36000 within this using scope, since the single delete
            // may scan every mail item.
            using (new FixValue<int>(database, nameof(database.CommandTimeout), 36000, true))
            using (DatabaseSession session = database.CreateSession(nameof(DeleteUnusedMessages)))
            {
                deleteQuery.ExecuteNonQuery(false);
                session.Commit();
                MailServerLogger.NLog.Info("MessagesGateway.DeleteUnusedMessages DONE");
            }
        }

        /// <summary>
        /// Deletes the MailItems rows whose PK is returned by the given select.
        /// </summary>
        private static DeleteQueryBuilder BuildDeleteUnusedMessagesQuery(DatabaseGateway database, SelectQueryBuilder messagesToDeleteSelect)
        {
            return DeleteQueryBuilder.Create(SystemTables.MailItems, database)
                .DeleteWithRowLock()
                .WithOneOfTerm(MailItems.PK, messagesToDeleteSelect);
        }

        /// <summary>
        /// Selects the ids of items of type 0 that have no match in either joined subquery. The
        /// null checks on the joined columns drop every item that is still in use or attached to
        /// another message.
        /// </summary>
        private static SelectQueryBuilder BuildMessagesToDeleteSelectQuery(DatabaseGateway database, SelectQueryBuilder messagesInUseSelect, SelectQueryBuilder messagesAsAttachmentsSelect)
        {
            SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(SystemTables.MailItems, "mi", database)
                .AddField(MailItems.PK)
                .WithTerm(MailItems.Type, OperationType.Equal, 0);

            selectQuery.AddJoinQuery(messagesInUseSelect, "messagesInUseSelect").On.AddTerm(MailMessageUsers.ItemID, OperationType.Equal, selectQuery.Field(MailItems.PK));
            selectQuery.AddJoinQuery(messagesAsAttachmentsSelect, "messagesAsAttachmentsSelect").On.AddTerm(MailAttachments.AttachmentID, OperationType.Equal, selectQuery.Field(MailItems.PK));

            selectQuery.WhenIsNull(selectQuery.Field("messagesInUseSelect", MailMessageUsers.ItemID))
                .WhenIsNull(selectQuery.Field("messagesAsAttachmentsSelect", MailAttachments.AttachmentID));

            return selectQuery;
        }

        /// <summary>
        /// Ids of messages attached to other items. These are kept even when no user still holds
        /// them.
        /// </summary>
        private static SelectQueryBuilder BuildMessagesAsAttachmentsSelectQuery(DatabaseGateway database)
        {
            return SelectQueryBuilder.Create(SystemTables.MailAttachments, database)
                .AddField(MailAttachments.AttachmentID)
                .WithTerm(MailAttachments.AttachmentType, OperationType.Equal, (int)AttachmentType.MailItem);
        }

        /// <summary>
        /// Item ids that still have a non-Deleted address row for a user other than EvreTroId. Rows
        /// of EvreTroId alone do not keep a message from being deleted.
        /// </summary>
        private static SelectQueryBuilder BuildMessagesInUseSelectQuery(DatabaseGateway database)
        {
            SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.MailMessageUsers, database)
                .AddField(MailMessageUsers.ItemID)
                .WithTerm(MailMessageUsers.Deleted, OperationType.Equal, 0)
                .WithTerm(MailMessageUsers.UserID, OperationType.NotEqual, UsersGateway.EvreTroId);

            return query;
        }
        #endregion
    }
}
