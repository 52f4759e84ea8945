/*
 * Reads and writes mail items and their attachments through a query builder: category links, item
 * bodies, attachment lists, attached file contents, and the insert and update queries used to save
 * an item. An item's attachments are rows in MailAttachments, each pointing through AttachmentID
 * and AttachmentType at a row in MailAttachedFiles, MailAttachedObjects or MailItems. Object
 * attachments are filtered by access: a select over AccessRightsCache is built per parameter-group
 * table and attached to the main query as the allowedObjects CTE. Saving is split into builders
 * that add queries to a Batch. For a new item, the attachment inserts are chained as
 * identity-dependent queries, so link rows get their ids once the parent rows are inserted. File
 * contents come from temporary files registered by RegisterAttachmentFileAsync and are stored
 * either in the database or in FilesDataFolder, selected by the static IsFilesDataOnDisk flag that
 * all instances share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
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
using Gateway = SelroLia.DOCs.DatabaseObjects.Gateways.Gateway;

namespace SelroLia.DOCs.Server.Mail
{
    /// <summary>
    /// Gateway for the mail tables; every query goes through the Database and Session supplied by
    /// the base Gateway.
    /// </summary>
    public class MailGateway : Gateway
    {
        /// <summary>
        /// Thrown by BuildAddAttachmentQueries when a file attachment's Guid has no registered
        /// temporary file. FileName carries the attachment's Name property.
        /// </summary>
        public class NoFileToAttachException : Exception
        {
            public string FileName { get; set; }

            public NoFileToAttachException()
            {
            }
        }

        /// <summary>
        /// Thrown by SaveFileAttchmentsOnDisk when the target folder is missing. Inside MailGateway
        /// the unqualified name DirectoryNotFoundException resolves to this nested type, not to the
        /// System.IO one.
        /// </summary>
        public class DirectoryNotFoundException : Exception
        {
            public string DirectoryName { get; set; }

            public DirectoryNotFoundException()
            {
            }
        }

        /// <summary>
        /// Table aliases shared by the attachment-reading queries: a for MailAttachments, f for
        /// MailAttachedFiles, i for MailItems, o for MailAttachedObjects. The joins, fields and
        /// terms added by the helper methods all refer to these exact aliases, so renaming one must
        /// be done everywhere.
        /// </summary>
        const string _aliasA = "a";
        const string _aliasF = "f";
        const string _aliasI = "i";
        const string _aliasO = "o";
        /// <summary>
        /// Name and alias of the CTE holding per-object access results. Its three columns, RefId,
        /// ObjectId and IsAllowed, are declared in AddAccessForAttachmentsQueryToMainQuery and read
        /// by AddAccessJoin and the access filters.
        /// </summary>
        const string _allowedObjectsCteTableName = "allowedObjects";
        const string _allowedObjectsCteAlias = "ao";
        const string _fnRefId = "RefId";
        const string _fnObjectId = "ObjectId";
        const string _fnIsAllow = "IsAllowed";

        public MailGateway(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public MailGateway(Gateway gateway)
            : base(gateway)
        {
        }

        /// <summary>
        /// When true and FilesDataFolder exists, GetFile reads contents from disk and
        /// DeleteUnusedAttachments also deletes orphaned files there. Being static, the setting
        /// applies to every gateway instance.
        /// </summary>
        public static bool IsFilesDataOnDisk { get; set; }

        /// <summary>
        /// Folder where file contents are stored under the attached file's numeric id as the file
        /// name; for example, id 42 becomes FilesDataFolder/42.
        /// </summary>
        public static string FilesDataFolder { get; set; }

        /// <summary>
        /// Selects the ids of mail items that the user takes part in as a message recipient or as a
        /// task user. The two OneOf terms test the same PK against the two subqueries. Switching
        /// the WHERE operator to Or lets an id qualify when it appears in either list, rather than
        /// requiring it in both.
        /// </summary>
        protected virtual SelectQueryBuilder BuildSelectUserItemIdsQuery(int userId)
        {
            SelectQueryBuilder selectUserItemsIds = SelectQueryBuilder.Create(SystemTables.MailItems, Database)
                .AddField(MailItems.PK)
                .WithOneOfTerm(MailItems.PK, BuildSelectUserMessageIdsQuery(userId))
                .WithOneOfTerm(MailItems.PK, BuildSelectUserTasksIdsQuery(userId));
            selectUserItemsIds.Where.LogicalOperator = LogicalOperatorType.Or;
            return selectUserItemsIds;
        }

        /// <summary>
        /// Distinct item ids that have a MailMessageUserParams row for this user.
        /// </summary>
        protected SelectQueryBuilder BuildSelectUserMessageIdsQuery(int userId)
        {
            return SelectQueryBuilder.Create(SystemTables.MailMessageUserParams, Database)
               .AddField(MailMessageUserParams.ItemID)
               .WithTerm(MailMessageUserParams.UserID, OperationType.Equal, userId)
               .Distinct();
        }

        /// <summary>
        /// Distinct task item ids from MailTaskUsers. WithTermIf adds the user filter only when
        /// userId is positive, so userId 0 returns the ids of every task that has any user row.
        /// </summary>
        protected SelectQueryBuilder BuildSelectUserTasksIdsQuery(int userId)
        {
            var selectUserTasksIds = SelectQueryBuilder.Create(SystemTables.MailTaskUsers, Database)
                .SetQueryName("8296AC77-BFD1-427B-AC3D-BF5CC79FC811")
                .AddField(MailTaskUsers.ItemID);
            return selectUserTasksIds.WithTermIf(userId > 0, MailTaskUsers.UserID, OperationType.Equal, userId).Distinct();
        }

        /// <summary>
        /// Links each given item to a category, skipping links that already exist. Existing links
        /// for this category and item type are first read into a set. Only ids missing from that
        /// set get an insert, and all the inserts run together in one Batch.
        /// </summary>
        public void AddCategory(int category, List<int> userItemId, MailItemType itemType)
        {
            // The existing-link lookup is narrowed to the same category, type and id list that the
            // inserts would use, so the set holds exactly the ids that would otherwise be inserted
            // twice.
            var existent = SelectQueryBuilder.Create(SystemTables.MailItemCategories, Database)
                .AddField(MailItemCategories.MailItemUserID)
                .WithTerm(MailItemCategories.CategoryID, OperationType.Equal, category)
                .WithTerm(MailItemCategories.ItemType, OperationType.Equal, (int)itemType)
                .WithOneOfTerm(MailItemCategories.MailItemUserID, userItemId)
                .Get<HashSet<int>>(true);

            var batch = new Batch(Database);

            foreach (var id in userItemId)
            {
                if (!existent.Contains(id))
                {
                    var itemCategoryQuery = InsertQueryBuilder.Create(SystemTables.MailItemCategories, Database)
                        .SetFieldValue(MailItemCategories.CategoryID, category)
                        .SetFieldValue(MailItemCategories.ItemType, (int)itemType)
                        .SetFieldValue(MailItemCategories.MailItemUserID, id);

                    batch.AddQuery(itemCategoryQuery);
                }
            }

            batch.Execute();
        }

        /// <summary>
        /// Deletes, in a single statement, the links between this category and the given items of
        /// this item type.
        /// </summary>
        public void RemoveCategory(int category, List<int> userItemId, MailItemType itemType)
        {
            DeleteQueryBuilder.Create(SystemTables.MailItemCategories, Database)
                .WithTerm(MailItemCategories.ItemType, OperationType.Equal, (int)itemType)
                .WithTerm(MailItemCategories.CategoryID, OperationType.Equal, category)
                .WithOneOfTerm(MailItemCategories.MailItemUserID, userItemId)
                .ExecuteNonQuery(true);
        }

        /// <summary>
        /// Deletes every category link of the given item type for the listed items, whatever the
        /// category.
        /// </summary>
        public void ClearCategories(List<int> userItemId, MailItemType itemType)
        {
            DeleteQueryBuilder.Create(SystemTables.MailItemCategories, Database)
                .WithTerm(MailItemCategories.ItemType, OperationType.Equal, (int)itemType)
                .WithOneOfTerm(MailItemCategories.MailItemUserID, userItemId)
                .ExecuteNonQuery(true);
        }

        /// <summary>
        /// Returns the item's body, or an empty string when checkAccess is on and the current user
        /// has no access. Access is checked with the item treated as an attachment of type
        /// MailItem, the same check GetFile uses for files.
        /// </summary>
        public string GetBody(int itemId, bool checkAccess = true)
        {
            if (checkAccess && !CheckUserAttachmentAccess(itemId, AttachmentType.MailItem))
            {
                return string.Empty;
            }

            return SelectQueryBuilder.Create(SystemTables.MailItems, Database)
                .AddField(MailItems.Body)
                .WithTerm(MailItems.PK, OperationType.Equal, itemId)
                .ExecuteScalar<string>(true);
        }

        /// <summary>
        /// Lists an item's attachments. The base link-table select is left-joined to files, objects
        /// and mail items, and each row is turned into the matching Attachment subclass.
        /// Non-admins, or admins when AccessRightsChecksAdmins is set, also get the allowedObjects
        /// CTE and a filter that drops object attachments without an allowed access row. The field
        /// indexes recorded along the way tell the readers where each table's columns start.
        /// </summary>
        public List<Attachment> GetAttachments(int itemId)
        {
            SelectQueryBuilder accessForAttachmentsQuery = null;
            // isAdmin means access checks are skipped: the user is an administrator and
            // administrators are not subject to checks.
            var isAdmin = Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins;
            if (!isAdmin)
            {
                accessForAttachmentsQuery = BuildAccessForAttachmentsQuery(itemId);
            }

            SelectQueryBuilder query = CreateMailAttachmentsSelectQuery("3E83F82A-F736-4F45-B81A-42E0820FC104");
            // The access query is null when the item has no object attachments that resolve to a
            // parameter group. In that case no CTE is attached and no access filter is added, even
            // for non-admins.
            bool hasCheckedObjects = accessForAttachmentsQuery != null;
            if (hasCheckedObjects)
            {
                AddAccessForAttachmentsQueryToMainQuery(query, accessForAttachmentsQuery);
            }

            Join joinFile = query.AddJoin(SystemTables.MailAttachedFiles, _aliasF, JoinType.LeftOuter);
            joinFile.On.AddTermEquals(_aliasF, MailAttachedFiles.PK, _aliasA, MailAttachments.AttachmentID);
            // The AttachmentType term in the join condition makes f match only link rows of that
            // type. Other rows get nulls in the f columns, which ReadFileAttachment treats as "no
            // file".
            joinFile.On.AddTermEquals(_aliasA, MailAttachments.AttachmentType, 0);
            // The base select already has four fields (ordinals 0 to 3), so the file fields start
            // at 4: Name at 4 and Size at 5. The object fields then start at 6, and the item
            // fields at 11.
            int fileFieldsIndex = query.FieldCount;
            query.AddField(_aliasF, MailAttachedFiles.Name);
            query.AddField(_aliasF, MailAttachedFiles.Size);
            AddObjectsJoin(query);
            // The CTE join references the allowedObjects name, so it may only be added when
            // AddAccessForAttachmentsQueryToMainQuery has declared that CTE above.
            if (!isAdmin && hasCheckedObjects)
            {
                AddAccessJoin(query);
            }
            int objectFieldsIndex = AddMailAttachedObjectsFields(query);

            Join joinItems = query.AddJoin(SystemTables.MailItems, _aliasI, JoinType.LeftOuter);
            joinItems.On.AddTermEquals(_aliasI, MailItems.PK, _aliasA, MailAttachments.AttachmentID);
            // As with files, only link rows of this type match a MailItems row. The item's Type
            // and Subject are null for all other rows.
            joinItems.On.AddTermEquals(_aliasA, MailAttachments.AttachmentType, 2);
            int itemFieldsIndex = query.FieldCount;
            query.AddField(_aliasI, MailItems.Type);
            query.AddField(_aliasI, MailItems.Subject);

            AddItemIdTerm(query, itemId);
            if (!isAdmin && hasCheckedObjects)
            {
                // The access rules form their own Or-block, "access", with two alternatives. The
                // first passes an object attachment that has an object and a CTE row with
                // IsAllowed equal to 1. The second passes rows with no object. Because the CTE is
                // left-joined, an object with no CTE row has a null IsAllowed and fails the first
                // alternative.
                var access = query.Where.AddBlock(LogicalOperatorType.Or, "access");
                var allowAccess = access.AddBlock(LogicalOperatorType.And);
                // у объектных вложений может не быть объекта - тогда у них нет доступа
                allowAccess.AddTerm(_aliasO, MailAttachedObjects.ObjectID, OperationType.IsNot, Database.ValuesManager.NullValueString);
                // если доступ закрыт, то проверяется isAllowed
                allowAccess.AddTermEquals(_allowedObjectsCteAlias, _fnIsAllow, query.Escape(1));
                // для вложений, не являющихся объектными, проверка не требуется
                access.AddTerm(_aliasO, MailAttachedObjects.ObjectID, OperationType.Is, Database.ValuesManager.NullValueString);
            }

            // Ordering by the link-table key keeps the returned list in a stable order across
            // calls.
            AddOrderMailAttachmentsPk(query);
            return ReadAttachments<Attachment>(query, ReadMailAttachment, fileFieldsIndex, objectFieldsIndex, itemFieldsIndex);

            // Picks the reader for the row's attachment type. It returns null for any other type,
            // or when the joined table has no matching row, and ReadAttachments drops those rows.
            Attachment ReadMailAttachment(int fileIndex, int objectIndex, int itemIndex, DbDataReader reader, AttachmentType type, int attachmentId)
            {
                Attachment result = null;
                switch (type)
                {
                    case AttachmentType.File:
                        result = ReadFileAttachment(fileIndex, reader, attachmentId);
                        break;
                    case AttachmentType.Object:
                        result = ReadObjectAttachment(objectIndex, reader, attachmentId);
                        break;
                    case AttachmentType.MailItem:
                        result = ReadMailItemAttachment(itemIndex, reader, attachmentId);
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Copies an uploaded stream into the temporary file keyed by the Guid's string form. An
        /// earlier temporary file with the same key is disposed first, so re-uploading the same
        /// Guid replaces its contents. The copy runs in DefaultBufferSize chunks through a rented
        /// buffer. The input stream is read to its end but is not closed here.
        /// </summary>
        public static async ValueTask RegisterAttachmentFileAsync(Guid fileGuid, Stream file)
        {
            if (FilesManager.TryGetTemporaryFile(fileGuid.ToString(), out TemporaryFile oldTemp))
            {
                oldTemp.Dispose();
            }
            var tmp = FilesManager.GetOrCreateTemporaryFile(fileGuid.ToString());
            var buffer = ArrayBuffers<byte>.Rent(StreamHelper.DefaultBufferSize);
            int readBytes = 0;
            // FileShare.None keeps the temporary file locked against other openers while the
            // upload is being written.
            using (var fileFs = tmp.OpenFileStream(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                while ((readBytes = await file.ReadAsync(buffer, 0, StreamHelper.DefaultBufferSize).ConfigureAwait(false)) > 0)
                {
                    await fileFs.WriteAsync(buffer, 0, readBytes).ConfigureAwait(false);
                }
            }

            ArrayBuffers<byte>.Return(buffer);
        }

        /// <summary>
        /// Looks the item up by its key against the PK and Guid columns. If a row is found, isNew
        /// becomes false, the row's id is written back into item.Key.Id, and isSent is true when
        /// SentDate is not null. If no row is found, the defaults stay: isNew true, isSent false.
        /// </summary>
        protected void CheckItem(out bool isNew, out bool isSent, MailItem item)
        {
            isNew = true;
            isSent = false;
            var searchItem = SelectQueryBuilder.Create(SystemTables.MailItems, Database)
                .AddField(MailItems.PK)
                .AddField(MailItems.SentDate)
                .AddKeyTerm(item.Key, MailItems.PK, MailItems.Guid);
            using (new DatabaseSession(Database))
            using (DbDataReader reader = searchItem.ExecuteReader())
            {
                if (reader.Read())
                {
                    isNew = false;
                    item.Key.Id = reader.GetInt32(0);
                    isSent = !reader.IsDBNull(1);
                }
            }
        }

        /// <summary>
        /// Adds the queries that store an item's attachments to the batch. It returns the temporary
        /// files of file attachments, or null when there are no attachments or none of them are
        /// files. Each attachment gets a link row in MailAttachments. Objects and files also get a
        /// detail row first, and the link's AttachmentID is filled from that row's identity. For a
        /// new item, the queries hang off itemInsert, so ItemID comes from the inserted item's
        /// identity. For an existing item, the queries go straight into the batch with item.Key.Id.
        /// </summary>
        protected List<TemporaryFile> BuildAddAttachmentQueries(MailItem item, bool isNewItem,
            Batch batch, BatchQuery itemInsert, bool saveFilesData)
        {
            if (item.Attachments.IsNullOrEmpty()) return null;

            List<TemporaryFile> tempFilesList = null;

            foreach (Attachment attachment in item.Attachments)
            {
                // создание запроса добавления объектной и файловой вложенности.
                // А так же добавления связи между сообщением и вложенностью.
                InsertQueryBuilder getInsertAttachmentInfo = InsertQueryBuilder.Create(SystemTables.MailAttachments, Database)
                    .SetQueryName("AE09A0B5-6EE0-46C2-B8E9-B5A25D45CB06");
                // The link-row builder is filled first. Depending on the branch below, it is
                // queued directly, or later made dependent on the item insert or on a detail
                // insert.
                getInsertAttachmentInfo.SetFieldValue(MailAttachments.AttachmentType, (int)attachment.Type);

                if (!isNewItem)
                {
                    getInsertAttachmentInfo.SetFieldValue(MailAttachments.ItemID, item.Key.Id);
                }

                getInsertAttachmentInfo.SetFieldValue(MailAttachments.ExtendedType, getInsertAttachmentInfo.Escape(attachment.ExtendedType))
                    .SetFieldValue(MailAttachments.ExtendedData, getInsertAttachmentInfo.Escape(attachment.ExtendedData));

                // A key must exist so its Id can be tested here and so the detail insert's
                // identity has a key object to attach to.
                attachment.Key ??= new PrimaryKey();
                
                // An attachment with a positive id already has its detail row, so only a new link
                // row pointing at that id is added.
                if (attachment.Key.Id > 0)
                {
                    getInsertAttachmentInfo.SetFieldValue(MailAttachments.AttachmentID, attachment.Key.Id);
                    if (isNewItem)
                    {
                        itemInsert.AddIdentityDependentQuery(getInsertAttachmentInfo, MailAttachments.ItemID);
                    }
                    else
                    {
                        batch.AddQuery(getInsertAttachmentInfo);
                    }
                }
                else
                {
                    InsertQueryBuilder insertAttachmentInfo = null;
                    BatchQuery batchGetInsertAttachmentInfo;
                    IdentityDependentBatchQuery batchGetInsertAttachmentInfoId;

                    switch (attachment.Type)
                    {
                        case AttachmentType.Object:
                            var objectAttachment = (ObjectAttachment)attachment;
                            insertAttachmentInfo = InsertQueryBuilder.Create(SystemTables.MailAttachedObjects, Database);
                            insertAttachmentInfo.SetFieldValue(MailAttachedObjects.GroupID, objectAttachment.GroupId)
                                .SetFieldValue(MailAttachedObjects.ClassID, objectAttachment.ClassId)
                                .SetFieldValue(MailAttachedObjects.ObjectID, objectAttachment.ObjectId)
                                .SetFieldValue(MailAttachedObjects.GroupName, insertAttachmentInfo.Escape(objectAttachment.GroupName))
                                .SetFieldValue(MailAttachedObjects.ObjectName, insertAttachmentInfo.Escape(objectAttachment.ObjectName));
                            break;
                        case AttachmentType.File:
                            var fileAttachment = (FileAttachment)attachment;
                            // A file attachment can only be saved if its contents were registered
                            // earlier through RegisterAttachmentFileAsync under the same Guid.
                            if (!FilesManager.TryGetTemporaryFile(fileAttachment.Guid.ToString(), out var temp))
                            {
                                throw new NoFileToAttachException() { FileName = fileAttachment.Name };
                            }

                            insertAttachmentInfo = InsertQueryBuilder.Create(SystemTables.MailAttachedFiles, Database);
                            insertAttachmentInfo.SetFieldValue(MailAttachedFiles.Name, insertAttachmentInfo.Escape(fileAttachment.FileName));

                            // With saveFilesData the whole file is read into memory and written to
                            // the Data column, and Size comes from the byte count. Otherwise only
                            // the size on disk is stored and Data is not set here. In both cases
                            // the assignment also updates fileAttachment.Size.
                            if (saveFilesData)
                            {
                                var data = File.ReadAllBytes(temp.FullPath);
                                insertAttachmentInfo.SetFieldValue(MailAttachedFiles.Size, fileAttachment.Size = data.Length);
                                insertAttachmentInfo.SetFieldValue(MailAttachedFiles.Data, insertAttachmentInfo.Escape(data));
                            }
                            else
                            {
                                insertAttachmentInfo.SetFieldValue(MailAttachedFiles.Size, fileAttachment.Size = new FileInfo(temp.FullPath).Length);
                            }

                            if (tempFilesList == null)
                            {
                                tempFilesList = new List<TemporaryFile>();
                            }

                            // The temporary files are returned so the caller can move or dispose
                            // them once the batch has run.
                            tempFilesList.Add(temp);
                            break;
                        case AttachmentType.MailItem:
                            // A mail-item attachment refers to another item by its key id and has
                            // no detail table, so only the link row is queued.
                            var mailItemAttachment = (MailItemAttachment)attachment;
                            getInsertAttachmentInfo.SetFieldValue(MailAttachments.AttachmentID, mailItemAttachment.Key.Id);
                            if (isNewItem)
                            {
                                itemInsert.AddIdentityDependentQuery(getInsertAttachmentInfo, MailAttachments.ItemID);
                            }
                            else
                            {
                                batch.AddQuery(getInsertAttachmentInfo);
                            }

                            break;
                    }

                    // insertAttachmentInfo is set only by the object and file branches.
                    // ReturnIdentity makes the new detail-row id available to the link row that
                    // depends on it.
                    if (insertAttachmentInfo != null)
                    {
                        insertAttachmentInfo.ReturnIdentity = true;
                        if (isNewItem)
                        {
                            batchGetInsertAttachmentInfo = itemInsert.AddDependentQuery(insertAttachmentInfo);
                        }
                        else
                        {
                            batchGetInsertAttachmentInfo = batch.AddQuery(insertAttachmentInfo);
                        }

                        // Получение объектной и файловой вложенности
                        batchGetInsertAttachmentInfo.Key = attachment.Key;
                        // The link row takes its AttachmentID from the detail insert's identity.
                        // For a new item it also takes its ItemID from the item insert, so it
                        // needs both identities before it can run.
                        batchGetInsertAttachmentInfoId = batchGetInsertAttachmentInfo.AddIdentityDependentQuery(getInsertAttachmentInfo, MailAttachments.AttachmentID);
                        if (isNewItem)
                        {
                            batchGetInsertAttachmentInfoId.AddParentIdentityQuery(MailAttachments.ItemID, itemInsert);
                        }
                    }
                }
            }

            return tempFilesList;
        }

        /// <summary>
        /// Moves registered temporary files into the files folder, naming each target file by the
        /// attachment's id. Those ids must already be filled in, which is after the batch that
        /// inserted the file rows has run. A temporary path matches an attachment when its file
        /// name equals the attachment Guid's string. An attachment is skipped when no temporary
        /// path matches or when the target file already exists, so existing files are never
        /// overwritten.
        /// </summary>
        protected static void SaveFileAttchmentsOnDisk(FileAttachment[] attachments, string path, IEnumerable<string> tempFiles)
        {
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException() { DirectoryName = path };
            }
            
            foreach (var attach in attachments)
            {
                string tempFile = tempFiles.FirstOrDefault(tf => Path.GetFileName(tf) == attach.Guid.ToString());
                string file = Path.Combine(path, attach.Key.Id.ToString());
                if (tempFile != null && !File.Exists(file))
                {
                    File.Move(tempFile, file);
                }
            }
        }

        /// <summary>
        /// Returns a file attachment's contents, or null when the check denies access or the file
        /// is not found. In disk mode the database Data column is not consulted: a missing file on
        /// disk gives null.
        /// </summary>
        public byte[] GetFile(int fileId, bool checkAccess = true)
        {
            if (checkAccess && !CheckUserAttachmentAccess(fileId, AttachmentType.File))
            {
                return null;
            }

            if (IsFilesDataOnDisk && Directory.Exists(FilesDataFolder))
            {
                string filePath = Path.Combine(FilesDataFolder, fileId.ToString());
                if (File.Exists(filePath))
                {
                    return File.ReadAllBytes(filePath);
                }

                return null;
            }

            // The inner join to link rows with AttachmentType 0 returns data only for files that
            // some link row still references as a file.
            SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.MailAttachedFiles, "f", Database)
                .AddField("f", MailAttachedFiles.Data)
                .WithTerm("f", MailAttachedFiles.PK, OperationType.Equal, fileId);
            Join joinAttachments = query.AddJoin(SystemTables.MailAttachments, "a", JoinType.Inner);
            joinAttachments.On.AddTerm("a", MailAttachments.AttachmentID, OperationType.Equal, "f", MailAttachedFiles.PK);
            joinAttachments.On.AddTerm("a", MailAttachments.AttachmentType, OperationType.Equal, 0);
            return query.ExecuteScalar<byte[]>(true);
        }
        
        /// <summary>
        /// Cleans up attachment storage. It deletes object and file detail rows that no link row
        /// references, deletes link rows according to the checks in
        /// BuildEmptyAttachmentsDeleteQuery, and in disk mode deletes the orphaned files in
        /// FilesDataFolder. The disk cleanup runs first and outside the transaction, because it has
        /// to find the orphaned file ids before the database delete removes their rows. The three
        /// deletes then run in one session and are committed together.
        /// </summary>
        public static void DeleteUnusedAttachments(DatabaseGateway database)
        {
            MailServerLogger.NLog.Info($"{nameof(MailGateway)}.{nameof(DeleteUnusedAttachments)} START");
            
            var objectAttachmentsDeleteQuery = BuildObjectsDeleteQuery(database);
            var usedFileAttachmentsSelect = BuildUsedMailAttachmentsSelectQuery<MailAttachedFiles>(database, SystemTables.MailAttachedFiles,
                MailAttachedFiles.PK, AttachmentType.File);
            var fileAttachmentsDeleteQuery = BuildFilesDeleteQuery(database, usedFileAttachmentsSelect);
            var emptyAttachmentsDeleteQuery = BuildEmptyAttachmentsDeleteQuery(database);
            
            if (IsFilesDataOnDisk && Directory.Exists(FilesDataFolder))
            {
                DeleteUnusedFilesDataOnDisk(database, usedFileAttachmentsSelect);
            }
            
            using (new FixValue<int>(database, "CommandTimeout", Timeouts.LongOperationTimeout, true))
            using (DatabaseSession session = database.CreateSession(nameof(DeleteUnusedAttachments), true))
            {
                objectAttachmentsDeleteQuery.ExecuteNonQuery(false);
                fileAttachmentsDeleteQuery.ExecuteNonQuery(false);
                emptyAttachmentsDeleteQuery.ExecuteNonQuery(false);
                session.Commit();
            }

            MailServerLogger.NLog.Info($"{nameof(MailGateway)}.{nameof(DeleteUnusedAttachments)} DONE");
        }
        
        /// <summary>
        /// Builds the delete on MailAttachments. Each of the three inversed blocks pairs one
        /// AttachmentType value with a not-exists test against the table that type points to: 1
        /// with MailAttachedObjects, 0 with MailAttachedFiles, 2 with MailItems. The blocks are
        /// combined with Or.
        /// </summary>
        private static DeleteQueryBuilder BuildEmptyAttachmentsDeleteQuery(DatabaseGateway database)
        {
            var deleteEmptyAttachments = DeleteQueryBuilder.Create(SystemTables.MailAttachments, database)
                .DeleteWithRowLock();
            deleteEmptyAttachments.Where.LogicalOperator = LogicalOperatorType.Or;

            TermBlock objectAttachments = deleteEmptyAttachments.Where.AddBlockInversed();
            var objectAttachmentsExistsQuery = CreateDeleteAttachmentSubquery<MailAttachedObjects>(database, SystemTables.MailAttachedObjects, MailAttachedObjects.PK);
            objectAttachments.AddTerm(MailAttachments.AttachmentType, OperationType.Equal, 1);
            objectAttachments.AddOneOfNotExistsTerm(objectAttachmentsExistsQuery);

            TermBlock fileAttachments = deleteEmptyAttachments.Where.AddBlockInversed();
            var fileAttachmentsExistsQuery = CreateDeleteAttachmentSubquery<MailAttachedFiles>(database, SystemTables.MailAttachedFiles, MailAttachedFiles.PK);
            fileAttachments.AddTerm(MailAttachments.AttachmentType, OperationType.Equal, 0);
            fileAttachments.AddOneOfNotExistsTerm(fileAttachmentsExistsQuery);

            TermBlock mailItemAttachments = deleteEmptyAttachments.Where.AddBlockInversed();
            var mailItemExistsQuery = CreateDeleteAttachmentSubquery<MailItems>(database, SystemTables.MailItems, MailItems.PK);
            mailItemAttachments.AddTerm(MailAttachments.AttachmentType, OperationType.Equal, 2);
            mailItemAttachments.AddOneOfNotExistsTerm(mailItemExistsQuery);

            return deleteEmptyAttachments;
        }
        
        /// <summary>
        /// Builds a "select 1" subquery on queryTable, correlated to the outer MailAttachments row
        /// by table name rather than alias. The outer delete is therefore created without an alias
        /// so that MailAttachments.AttachmentID resolves to its row.
        /// </summary>
        private static SelectQueryBuilder CreateDeleteAttachmentSubquery<T>(DatabaseGateway database, 
            SystemTables queryTable, T queryColumn) where T : Enum
        {
            var subquery = SelectQueryBuilder.Create(queryTable, database)
                .AddValueField(1, string.Empty, true);
            subquery.Where.AddTermEquals(SystemTables.MailAttachments, MailAttachments.AttachmentID, queryTable, queryColumn);
            return subquery;
        }
        
        /// <summary>
        /// Deletes file rows for which the used-files subquery finds no link row. The same subquery
        /// drives DeleteUnusedFilesDataOnDisk, so the disk cleanup and the row delete select the
        /// same set of files.
        /// </summary>
        private static DeleteQueryBuilder BuildFilesDeleteQuery(DatabaseGateway database, SelectQueryBuilder usedFilesSelect)
        {
            var deleteUnusedFiles = DeleteQueryBuilder.Create(SystemTables.MailAttachedFiles, database).DeleteWithRowLock();
            deleteUnusedFiles.Where.AddOneOfNotExistsTerm(usedFilesSelect);
            return deleteUnusedFiles;
        }

        /// <summary>
        /// Builds a "select 1" from MailAttachments, correlated to parentTable, for link rows of
        /// one attachment type. The type filter is needed because AttachmentID values from
        /// different tables can coincide. For example, file 5 and object 5 must not count as uses
        /// of each other.
        /// </summary>
        private static SelectQueryBuilder BuildUsedMailAttachmentsSelectQuery<T>(
            DatabaseGateway database, SystemTables parentTable, T parentFieldName, AttachmentType attachmentType) where T : Enum
        {
            var usedAttachmentsSelect = SelectQueryBuilder.Create(SystemTables.MailAttachments, database)
                .AddValueField(1, string.Empty, true)
                .WithTerm(SystemTables.MailAttachments, MailAttachments.AttachmentType, OperationType.Equal, (int)attachmentType);
            usedAttachmentsSelect.Where.AddTermEquals(SystemTables.MailAttachments, MailAttachments.AttachmentID, parentTable, parentFieldName);
            return usedAttachmentsSelect;
        }
        
        /// <summary>
        /// Deletes object detail rows that no object-type link row references.
        /// </summary>
        private static DeleteQueryBuilder BuildObjectsDeleteQuery(DatabaseGateway database)
        {
            var deleteObjects = DeleteQueryBuilder.Create(SystemTables.MailAttachedObjects, database).DeleteWithRowLock();
            var usedObjsSelect = BuildUsedMailAttachmentsSelectQuery<MailAttachedObjects>(database, SystemTables.MailAttachedObjects,
                MailAttachedObjects.PK, AttachmentType.Object);
            deleteObjects.Where.AddOneOfNotExistsTerm(usedObjsSelect);
            return deleteObjects;
        }

        /// <summary>
        /// Reads the ids of orphaned file rows and deletes their files from FilesDataFolder in
        /// parallel. A failure on one file is logged and the remaining files are still processed.
        /// </summary>
        private static void DeleteUnusedFilesDataOnDisk(DatabaseGateway database, SelectQueryBuilder usedFilesSelect)
        {
            SelectQueryBuilder getUnusedFiles = SelectQueryBuilder.Create(SystemTables.MailAttachedFiles, database).Distinct();
            getUnusedFiles.Where.AddOneOfNotExistsTerm(usedFilesSelect);
            var fileIds = getUnusedFiles.Get<List<int>>(true);

            // Uses half the processors, and at least one: 8 cores give 4, while 3 cores give 1
            // (integer division) and a single core gives 1.
            int maxDegree = Environment.ProcessorCount > 1 ? Environment.ProcessorCount / 2 : 1;

            Parallel.ForEach(
                fileIds, new ParallelOptions { MaxDegreeOfParallelism = maxDegree }, 
                fileId =>
                {
                    var filePath = Path.Combine(FilesDataFolder, fileId.ToString());
                    try
                    {
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        MailServerLogger.NLog.Error(ex);
                    }
                });
        }

        /// <summary>
        /// Queues the insert of a new item and returns its batch query, which is what
        /// BuildAddAttachmentQueries expects as itemInsert. Missing values are filled into the item
        /// itself: a new GuidKey, a fresh Guid, a ThreadGuid equal to the item's own Guid, a
        /// ReceivedDate of the current local time, and a ReadDate equal to ReceivedDate. Guid and
        /// Type are written only here; the remaining columns come from SetItemFieldValues, shared
        /// with the update path.
        /// </summary>
        protected BatchQuery BuildAddItemQuery(MailItem item, Batch batch)
        {
            InsertQueryBuilder itemInsert = InsertQueryBuilder.Create(SystemTables.MailItems, Database);
            itemInsert.ReturnIdentity = true;

            item.Key ??= new GuidKey();
            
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
                item.ReceivedDate = DateTime.Now;
            }

            if (!item.ReadDate.HasValue)
            {
                item.ReadDate = item.ReceivedDate;
            }

            itemInsert.SetFieldValue(MailItems.Guid, itemInsert.Escape(item.Key.Guid))
                .SetFieldValue(MailItems.Type, (int)item.Type);
            SetItemFieldValues(item, itemInsert);
            BatchQuery batchInsert = batch.AddQuery(itemInsert);
            // The batch query carries the item's key, and ReturnIdentity is set on the insert.
            batchInsert.Key = item.Key;
            return batchInsert;
        }

        /// <summary>
        /// Queues an update of an existing item's editable columns, located by item.Key.Id. Guid
        /// and Type are not changed.
        /// </summary>
        protected void BuildUpdateItemQuery(MailItem item, Batch batch)
        {
            var updateItemQuery = UpdateQueryBuilder.Create(SystemTables.MailItems, Database)
                .UpdateWithRowLock()
                .WithTerm(MailItems.PK, OperationType.Equal, item.Key.Id);
            SetItemFieldValues(item, updateItemQuery);
            batch.AddQuery(updateItemQuery);
        }

        /// <summary>
        /// Queues a delete of every link row of the item, followed by an update of its attachment
        /// counts from the current list. Link rows exist afterwards only if later queries in the
        /// same batch add them again. Example: three attachments, one with ExtendedType
        /// "HtmlImageAttachment", give AttachmentCount 3 and VisibleAttachmentCount 2; a null list
        /// gives 0 and 0.
        /// </summary>
        protected void BuildUpdateAttachmentCountQuery(MailItem item, Batch batch)
        {
            DeleteQueryBuilder deleteAttachmentQuery = DeleteQueryBuilder.Create(SystemTables.MailAttachments, Database)
                .DeleteWithRowLock()
                .WithTerm(MailAttachments.ItemID, OperationType.Equal, item.Key.Id);
            batch.AddQuery(deleteAttachmentQuery);
            var updateItemQuery = UpdateQueryBuilder.Create(SystemTables.MailItems, Database)
                .UpdateWithRowLock()
                .WithTerm(MailItems.PK, OperationType.Equal, item.Key.Id);
            updateItemQuery.SetFieldValue(MailItems.AttachmentCount, item.AttachmentCount = item.Attachments == null ? 0 : item.Attachments.Count)
                .SetFieldValue(MailItems.VisibleAttachmentCount, item.VisibleAttachmentCount = item.Attachments == null ? 0 : 
                    item.Attachments.Where(x => x.ExtendedType != "HtmlImageAttachment").Count());
            batch.AddQuery(updateItemQuery);
        }

        /// <summary>
        /// Writes the columns shared by insert and update, and stores the computed counts back on
        /// the item. The subject is escaped with a length of 255. SentDate is written only when it
        /// has a value, so an update never clears a stored SentDate. Attachments with ExtendedType
        /// "HtmlImageAttachment" are left out of the visible count.
        /// </summary>
        protected static void SetItemFieldValues(MailItem item, FieldValuesQueryBuilder query)
        {
            query.SetFieldValue(MailItems.Subject, query.Escape(item.Subject, 255));
            if (item.SentDate != null)
            {
                query.SetFieldValue(MailItems.SentDate, query.Escape(item.SentDate.Value));
            }

            query.SetFieldValue(MailItems.BodyType, (int)item.BodyType)
                .SetFieldValue(MailItems.Body, query.Escape(item.Body))
                .SetFieldValue(MailItems.AttachmentCount, item.AttachmentCount = item.Attachments?.Count ?? 0)
                .SetFieldValue(MailItems.VisibleAttachmentCount, item.VisibleAttachmentCount = item.Attachments == null ? 0 : 
                    item.Attachments.Where(x => x.ExtendedType != "HtmlImageAttachment").Count())
                .SetFieldValue(MailItems.ParentID, item.ParentId)
                .SetFieldValue(MailItems.ThreadGUID, query.Escape(item.ThreadGuid));
        }

        /// <summary>
        /// Returns whether the user, directly or through one of their groups, appears among the
        /// users returned by the GetAttachmentUsers table function for this attachment id and type.
        /// The id set holds the owner ids from the access info of the user's groups, plus the
        /// user's own id. OfType&lt;int&gt;() keeps only the values that are ints. The check passes
        /// when the first matching UserID returned is positive.
        /// </summary>
        protected bool CheckUserAttachmentAccess(int attachmentId, AttachmentType attachmentType)
        {
            HashSet<int> userGroupsIds = AccountsGateway.GetAccessInfo(Database, Session.Access.UserGroupIDs).Select(a => a.OwnerId).OfType<int>().ToHashSet();
            if (!userGroupsIds.Contains(UserId))
            {
                userGroupsIds.Add(UserId);
            }

            return SelectQueryBuilder.Create(Database.Naming.GetTableFunction(false, Functions.GetAttachmentUsers, "attachmentUsers", 
                attachmentId, (int)attachmentType), Database)
                .SetTop(1)
                .AddField("UserID")
                .WithOneOfTerm("UserID", userGroupsIds)
                .ExecuteInt(true) > 0;
        }

        /// <summary>
        /// Selects one row per object attachment of the item. The inner joins through classes to
        /// parameter groups drop link rows of every other type. The field order (table name,
        /// GroupID, ObjectID, CheckAccess, SupportsOwner) is relied on positionally by
        /// BuildAccessForAttachmentsQuery(int).
        /// </summary>
        private SelectQueryBuilder GetTableNamesForAttachmentsQuery(int itemId)
        {
            SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.MailAttachments, "a", Database)
                .WithNoLock()
                .AddField("pg", ParameterGroups.TableName)
                .AddField("o", MailAttachedObjects.GroupID)
                .AddField("o", MailAttachedObjects.ObjectID)
                .AddField("pg", ParameterGroups.CheckAccess)
                .AddField("pg", ParameterGroups.SupportsOwner)
                .WithTerm("a", MailAttachments.ItemID, OperationType.Equal, itemId);
            query.AddJoin(SystemTables.MailAttachedObjects, "o", JoinType.Inner).JoinWithNoLock().On
                .AddTerm("o", MailAttachedObjects.PK, OperationType.Equal, "a", MailAttachments.AttachmentID);
            query.AddJoin(SystemTables.Classes, "cl", JoinType.Inner).JoinWithNoLock().On
                .AddTerm("cl", Classes.PK, OperationType.Equal, "o", MailAttachedObjects.ClassID);
            query.AddJoin(SystemTables.ParameterGroups, "pg", JoinType.Inner).JoinWithNoLock().On
                .AddTerm("pg", ParameterGroups.PK, OperationType.Equal, "cl", Classes.GroupID);
            return query;
        }

        /// <summary>
        /// Builds the access select for the objects of one parameter group. It returns the group id
        /// as RefId, the object Id, and the Enabled value: the minimum arc_Enabled per object, or
        /// the constant 1 when access is not checked. Objects are grouped by Id and inner-joined to
        /// AccessRightsCache rows for this group. A row matches if it is a general row for one of
        /// the userIds (author 0, with an access object taken from the object's s_AccessObjectID,
        /// or 0 when unchecked). When owners are supported, rows authored by the user on objects
        /// owned by one of the userIds also match. ArgumentException is thrown when the group
        /// cannot be found.
        /// </summary>
        private SelectQueryBuilder BuildAccessForAttachmentsQuery(int referenceId, IEnumerable<int> objectIds,
            IEnumerable<int> userIds, int userId, bool needCheckAccess, bool isSupportOwner)
        {
            var queryBuilder = SelectQueryBuilder.Create(new ParameterGroupsGateway(this).GetParameterGroup(referenceId, true)
                                                         ?? throw new ArgumentException($"{nameof(referenceId)}"), Database)
                .WithNoLock()
                .AddValueField(referenceId, this.Field(_fnRefId), true)
                .AddField(SelroLia.DOCs.Common.SystemFields.Id)
                .AddFieldIf(needCheckAccess, this.SysFunc.Min(this.Field(AccessRightsCache.arc_Enabled)))
                .AddValueFieldIf(!needCheckAccess, 1, this.Field(AccessRightsCache.arc_Enabled), true)
                .WithOneOfTerm(SelroLia.DOCs.Common.SystemFields.Id, objectIds);
            queryBuilder.AddGroup(SelroLia.DOCs.Common.SystemFields.Id);

            var onBlock = queryBuilder.AddJoin(SelroLia.DOCs.DatabaseObjects.SystemTables.AccessRightsCache, string.Empty, JoinType.Inner).JoinWithNoLock().On;
            onBlock.AddTerm(AccessRightsCache.arc_ReferenceID, OperationType.Equal, referenceId);
            var conditionBlock = onBlock.AddBlock(LogicalOperatorType.Or);
            var allowBlock = conditionBlock.AddBlock(LogicalOperatorType.And);
            
            if (needCheckAccess)
            {
                allowBlock.AddTerm(AccessRightsCache.arc_s_AccessObjectID, OperationType.Equal,
                    queryBuilder.Field(SelroLia.DOCs.Common.SystemFields.s_AccessObjectID));
            }
            else
            {
                allowBlock.AddTerm(AccessRightsCache.arc_s_AccessObjectID, OperationType.Equal, 0);
            }

            allowBlock.AddTerm(AccessRightsCache.arc_s_AuthorID, OperationType.Equal, 0);
            allowBlock.AddOneOfTerm(AccessRightsCache.arc_UserID, userIds);

            if (isSupportOwner)
            {
                var denyBlock = conditionBlock.AddBlock(LogicalOperatorType.And);
                denyBlock.AddTerm(AccessRightsCache.arc_s_AccessObjectID, OperationType.Equal, 0);
                denyBlock.AddTerm(AccessRightsCache.arc_s_AuthorID, OperationType.Equal, userId);
                denyBlock.AddOneOfTerm(SelroLia.DOCs.Common.SystemFields.Owner, userIds);
            }
            
            return queryBuilder;
        }

        /// <summary>
        /// Returns the item's object attachments whose objects have no CTE row or have IsAllowed
        /// equal to 0, meaning attachments the current user may not open. No administrator
        /// exemption is applied. An empty list is returned when no object attachment resolves to a
        /// parameter group.
        /// </summary>
        protected List<ObjectAttachment> GetInaccessibleObjectAttachments(int itemId)
        {
            SelectQueryBuilder accessForAttachmentsQuery = BuildAccessForAttachmentsQuery(itemId);
            if (accessForAttachmentsQuery == null) return new List<ObjectAttachment>();

            SelectQueryBuilder query = CreateMailAttachmentsSelectQuery("6DD657EB-784A-47FD-B964-4F116BD2C666");
            AddAccessForAttachmentsQueryToMainQuery(query, accessForAttachmentsQuery);
            AddObjectsJoin(query);
            AddAccessJoin(query);
            // The base select has four fields, so the object fields start at ordinal 4. File and
            // item indexes are passed as 0 because ReadInaccessibleAttachment never reads them.
            int objectFieldsIndex = AddMailAttachedObjectsFields(query);
            AddItemIdTerm(query, itemId);
            var noAccessTerm = query.Where.AddBlock(LogicalOperatorType.And, "notAllowedObjects");
            var accessedObject = noAccessTerm.AddBlock(LogicalOperatorType.Or);
            accessedObject.AddTerm(_allowedObjectsCteAlias, _fnObjectId, OperationType.Is, Database.ValuesManager.NullValueString);
            accessedObject.AddTerm(_allowedObjectsCteAlias, _fnIsAllow, OperationType.Equal, 0);
            noAccessTerm.AddTerm(_aliasA, MailAttachments.AttachmentType, OperationType.Equal, 1);
            AddOrderMailAttachmentsPk(query);
            return ReadAttachments<ObjectAttachment>(query, ReadInaccessibleAttachment, 0, objectFieldsIndex, 0);

            ObjectAttachment ReadInaccessibleAttachment(int fileIndex, int objectIndex, int itemIndex, DbDataReader reader, AttachmentType type, int attachmentId)
            {
                ObjectAttachment result = null;
                if (type == AttachmentType.Object)
                {
                    result = ReadObjectAttachment(objectIndex, reader, attachmentId);
                }

                return result;
            }
        }

        /// <summary>
        /// Combines per-table access selects for all object attachments of the item, or returns
        /// null when there are none. Attachments are grouped by table name, and the first row of
        /// each group supplies the group id and the flags for the whole group. The lowest bit of
        /// CheckAccess selects the checked variant, and SupportsOwner must equal 1 to add the owner
        /// rule. Later groups are appended to the first select with AddUnion.
        /// </summary>
        private SelectQueryBuilder BuildAccessForAttachmentsQuery(int itemId)
        {
            SelectQueryBuilder accessForAttachmentsQuery = null;

            List<(string, int, int, int, int)> classInfo;
            using (new DatabaseSession(Database))
            {
                classInfo = GetTableNamesForAttachmentsQuery(itemId).ExecuteListTuple<string, int, int, int, int>();
            }

            var userId = Session.Access.UserId;
            var userGroupsIds = Session.Access.UserGroupIDs;
            var groupsForAttachments = classInfo.GroupBy(x => x.Item1);
            foreach (var groupForAttachments in groupsForAttachments)
            {
                var attachmentInfo = groupForAttachments.First();
                var checkObjects = BuildAccessForAttachmentsQuery(attachmentInfo.Item2, groupForAttachments.Select(x => x.Item3),
                    userGroupsIds, userId, (attachmentInfo.Item4 & 1) != 0, attachmentInfo.Item5 == 1);
                if (accessForAttachmentsQuery == null)
                {
                    accessForAttachmentsQuery = checkObjects;
                }
                else
                {
                    accessForAttachmentsQuery.AddUnion(true).AddSelectQuery(checkObjects, true);
                }
            }

            return accessForAttachmentsQuery;
        }

        /// <summary>
        /// Builds the base select on MailAttachments. Its first four fields, type, id, extended
        /// type and extended data, are read by ReadAttachments at ordinals 0 to 3, so they must
        /// stay first and in this order.
        /// </summary>
        private SelectQueryBuilder CreateMailAttachmentsSelectQuery(string queryName)
        {
            return SelectQueryBuilder.Create(SystemTables.MailAttachments, _aliasA, Database).SetQueryName(queryName)
                .AddField(_aliasA, MailAttachments.AttachmentType).AddField(_aliasA, MailAttachments.AttachmentID)
                .AddField(_aliasA, MailAttachments.ExtendedType).AddField(_aliasA, MailAttachments.ExtendedData);
        }

        /// <summary>
        /// Declares the access select as the allowedObjects CTE of the main query, with the columns
        /// RefId, ObjectId and IsAllowed added in that order.
        /// </summary>
        private void AddAccessForAttachmentsQueryToMainQuery(SelectQueryBuilder query, SelectQueryBuilder accessForAttachmentsQuery)
        {
            query.RecursiveQuery = new CTEQueryBuilder(Table(_allowedObjectsCteTableName, true), query);
            query.RecursiveQuery.RecursiveUnion.AddSelectQuery(accessForAttachmentsQuery, true);
            query.RecursiveQuery.AddField(Field(_fnRefId));
            query.RecursiveQuery.AddField(Field(_fnObjectId));
            query.RecursiveQuery.AddField(Field(_fnIsAllow));
        }

        /// <summary>
        /// Left-joins object detail rows only for link rows of type 1, so attachments of other
        /// types keep null o columns.
        /// </summary>
        private static void AddObjectsJoin(SelectQueryBuilder query)
        {
            Join joinObjects = query.AddJoin(SystemTables.MailAttachedObjects, _aliasO, JoinType.LeftOuter);
            joinObjects.On.AddTermEquals(_aliasO, MailAttachedObjects.PK, _aliasA, MailAttachments.AttachmentID);
            joinObjects.On.AddTermEquals(_aliasA, MailAttachments.AttachmentType, 1);
        }
        
        /// <summary>
        /// Left-joins the CTE by group id and object id. Attachments without an access row
        /// therefore stay in the result with null CTE columns, and the callers' filters decide what
        /// those nulls mean. It needs the o join and the CTE declaration already in place.
        /// </summary>
        private void AddAccessJoin(SelectQueryBuilder query)
        {
            var termBlock = query.AddJoin(Table(_allowedObjectsCteTableName, _allowedObjectsCteAlias, true), JoinType.LeftOuter).On;
            termBlock.AddTermEquals(_allowedObjectsCteAlias, _fnRefId, _aliasO, MailAttachedObjects.GroupID);
            termBlock.AddTermEquals(_allowedObjectsCteAlias, _fnObjectId, _aliasO, MailAttachedObjects.ObjectID);
        }
        
        /// <summary>
        /// Adds the five object columns in the order ReadObjectAttachment reads them, and returns
        /// the ordinal of the first one.
        /// </summary>
        private static int AddMailAttachedObjectsFields(SelectQueryBuilder query)
        {
            int objectFieldsIndex = query.FieldCount;
            query.AddField(_aliasO, MailAttachedObjects.ObjectID);
            query.AddField(_aliasO, MailAttachedObjects.GroupID);
            query.AddField(_aliasO, MailAttachedObjects.ClassID);
            query.AddField(_aliasO, MailAttachedObjects.ObjectName);
            query.AddField(_aliasO, MailAttachedObjects.GroupName);
            return objectFieldsIndex;
        }

        /// <summary>
        /// Restricts the query to link rows of one mail item.
        /// </summary>
        private static void AddItemIdTerm(SelectQueryBuilder query, int itemId)
        {
            query.Where.AddTerm(_aliasA, MailAttachments.ItemID, OperationType.Equal, itemId);
        }
        
        private static void AddOrderMailAttachmentsPk(SelectQueryBuilder query)
        {
            query.AddOrder(_aliasA, MailAttachments.PK);
        }

        /// <summary>
        /// Executes the query in its own database session and builds a list from the rows. The
        /// type, id, extended type and extended data are read at ordinals 0 to 3 with GetString,
        /// which needs non-null values. The callback receives the field offsets and decides which
        /// subclass to build. Rows for which it returns null are skipped.
        /// </summary>
        private List<TAttachment> ReadAttachments<TAttachment>(SelectQueryBuilder query,
            Func<int, int, int, DbDataReader, AttachmentType, int, TAttachment> readAttachment,
            int fileFieldsIndex, int objectFieldsIndex, int itemFieldsIndex)
            where TAttachment : Attachment
        {
            var attachments = new List<TAttachment>();
            using (new DatabaseSession(Database))
            using (DbDataReader reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    var type = (AttachmentType)reader.GetInt32(0);
                    int attachmentId = reader.GetInt32(1);
                    string extendedObjectType = reader.GetString(2);
                    string extendedObjectData = reader.GetString(3);
                    TAttachment attachment = readAttachment(fileFieldsIndex, objectFieldsIndex, itemFieldsIndex, reader, type, attachmentId);
                    if (attachment != null)
                    {
                        attachment.ExtendedType = extendedObjectType;
                        attachment.ExtendedData = extendedObjectData;
                        attachments.Add(attachment);
                    }
                }
            }

            return attachments;
        }

        /// <summary>
        /// A null Name column means the row is not a file link or its file row is missing, so null
        /// is returned. Size is read as a 64-bit value from the next column.
        /// </summary>
        private static FileAttachment ReadFileAttachment(int fileFieldsIndex, DbDataReader reader, int attachmentId)
        {
            FileAttachment result = null;
            if (!reader.IsDBNull(fileFieldsIndex))
            {
                result = new FileAttachment
                {
                    Key = new PrimaryKey(attachmentId),
                    FileName = reader.GetString(fileFieldsIndex),
                    Size = reader.GetInt64(fileFieldsIndex + 1)
                };
            }

            return result;
        }

        /// <summary>
        /// A null ObjectID marks a row without an object, and null is returned. The following four
        /// columns follow the order set by AddMailAttachedObjectsFields.
        /// </summary>
        private static ObjectAttachment ReadObjectAttachment(int objectFieldsIndex, DbDataReader reader, int attachmentId)
        {
            ObjectAttachment result = null;
            if (!reader.IsDBNull(objectFieldsIndex))
            {
                result = new ObjectAttachment
                {
                    Key = new PrimaryKey(attachmentId),
                    ObjectId = reader.GetInt32(objectFieldsIndex),
                    GroupId = reader.GetInt32(objectFieldsIndex + 1),
                    ClassId = reader.GetInt32(objectFieldsIndex + 2),
                    ObjectName = reader.GetString(objectFieldsIndex + 3),
                    GroupName = reader.GetString(objectFieldsIndex + 4)
                };
            }

            return result;
        }

        /// <summary>
        /// A null item Type means no linked mail item was joined, and null is returned. The subject
        /// is read from the next column.
        /// </summary>
        private static MailItemAttachment ReadMailItemAttachment(int itemFieldsIndex, DbDataReader reader, int attachmentId)
        {
            MailItemAttachment result = null;
            if (!reader.IsDBNull(itemFieldsIndex))
            {
                result = new MailItemAttachment
                {
                    Key = new PrimaryKey(attachmentId),
                    ItemType = (MailItemType)reader.GetInt32(itemFieldsIndex),
                    Subject = reader.GetString(itemFieldsIndex + 1)
                };
            }

            return result;
        }
    }
}
