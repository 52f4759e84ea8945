/*
 * Keeps the folder and file tree of the Files system reference group consistent, and records
 * downloads of its files. When folders are renamed or moved, or a file is duplicated, the stored
 * Path column is recomputed. The group and its Name and Path parameters are loaded lazily through
 * the FileReference, NameField and PathField properties, which the queries here use. Rename and
 * move read the folder under access terms, compute its new path, rebuild descendant paths with the
 * recursive BuildChildrenSelect, write everything in one batch, then check in through
 * DesktopCheckInGateway on a cloned connection. The download history methods combine stored paths
 * with the client's working folder into a local path, file name and XML description, then insert
 * FilesHistory rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DownloadsLog;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Queries and updates built here are scoped to the current session through the inherited
    /// ClientViewId, UserId, Session and Database members.
    /// </summary>
    public class FileReferenceGateway : Gateway
    {
        /// <summary>
        /// Raw table name used only by GetStorageFilesNames, which queries the table directly
        /// rather than through FileReference.
        /// </summary>
        private const string _filesTable = "Files";

        /// <summary>
        /// The two separators are used to join a working folder with a stored path and to split a
        /// path into folder and file name; they do not depend on the host platform.
        /// </summary>
        private const char _windowsDelimeter = '\\';

        private const char _linuxDelimeter = '/';

        /// <summary>
        /// Cached Files group; null until Initialize runs. The property getters check their own
        /// field, so any of the three being null triggers a full reload.
        /// </summary>
        private ParameterGroup _fileReference;

        private ParameterInfo _nameField;

        private ParameterInfo _pathField;

        public FileReferenceGateway(Database.DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        /// <summary>
        /// Loads the Files group and its Name and Path parameters together, so after one successful
        /// call all three cached fields are set.
        /// </summary>
        private void Initialize()
        {
            ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(this);
            // A missing group ends the load here, so later code never sees a null FileReference.
            _fileReference = groupsGateway.GetParameterGroup(SystemParameterGroups.Files, true, true, true, true) ?? throw new InvalidOperationException();
            // The Files group must be in the Normal activity state; for any other state the fault
            // carries the group caption and no field is cached.
            if (_fileReference.ActivityStatus != GroupActivityStatus.Normal)
            {
                throw Fault.Build(FaultType.ReferenceIsNotActiveError, _fileReference.Caption);
            }
            _nameField = _fileReference.Parameters.Find(SystemFileReferenceFields.Name);
            _pathField = _fileReference.Parameters.Find(SystemFileReferenceFields.Path);
        }

        /// <summary>
        /// Lazily initialized; the first access from any property loads all three cached members.
        /// </summary>
        public ParameterGroup FileReference
        {
            get
            {
                if (_fileReference == null)
                    Initialize();
                return _fileReference;
            }
        }

        public ParameterInfo NameField
        {
            get
            {
                if (_nameField == null)
                    Initialize();
                return _nameField;
            }
        }

        public ParameterInfo PathField
        {
            get
            {
                if (_pathField == null)
                    Initialize();
                return _pathField;
            }
        }

        /// <summary>
        /// Renames a folder and rewrites the Path of the folder and its descendants, then checks
        /// the change in and returns the folder as reported by check-in. It returns null when the
        /// name is unchanged, and throws when the folder row cannot be read or its path does not
        /// end with its name.
        /// </summary>
        public ReferenceDataObject RenameFolder(int folderId, string newName, string changelistComment)
        {
            AccessGateway accessGateway = new AccessGateway(this);

            // The alias is reused for every field and term so that the access terms added below
            // attach to the same table instance.
            string fileTableAlias = accessGateway.Alias(FileReference);
            SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(FileReference, fileTableAlias, Database).
                AddField(fileTableAlias, SystemFields.PK).
                AddField(fileTableAlias, NameField).
                AddField(fileTableAlias, PathField).
                WithTerm(fileTableAlias, SystemFields.ID, OperationType.Equal, folderId).
                WithTerm(fileTableAlias, SystemFields.ActualVersion, OperationType.Equal, 0).
                WithTerm(fileTableAlias, SystemFields.ClientViewID, OperationType.Equal, ClientViewId).
                WithTerm(fileTableAlias, SystemFields.Type, OperationType.GreaterThan, 1).
                WithTerm(fileTableAlias, SystemFields.Deleted, OperationType.Equal, 0);
            // Edit-access terms go into the WHERE clause, so a folder the user may not edit yields
            // no row and ends in the InvalidOperationException below.
            accessGateway.AddAccessTerms(FileReference, fileTableAlias, selectQuery, selectQuery.Where, AccessCommandId.ObjectEdit);
            
            int id;
            string path;
            string name;
            using (var databaseSession = new DatabaseSession(Database))
            {
                using (var reader = selectQuery.ExecuteReader())
                {
                    // No matching row means the folder is missing, is not this client view's
                    // ActualVersion 0 row, has Type 1 or lower, is deleted, or is not editable.
                    if (!reader.Read())
                        throw new InvalidOperationException();

                    id = reader.GetInt32(0);
                    name = reader.GetString(1);
                    // Renaming to the same name is a no-op and returns null before anything is
                    // written.
                    if (name == newName)
                        return null;
                    path = reader.GetString(2);
                    // The stored path must end with the current name so the name can be replaced
                    // in place; otherwise the path is inconsistent and the rename stops.
                    if (!path.EndsWith(name))
                        throw new InvalidOperationException();
                }

                // Swaps only the trailing name. Example: path "Docs\Old", name "Old", newName
                // "New" gives "Docs\" + "New" = "Docs\New".
                path = path.Remove(path.Length - name.Length) + newName;
                List<KeyValuePair<int, string>> updateList = new List<KeyValuePair<int, string>>{ new KeyValuePair<int, string>(id, path) };
                // The new folder path is passed as the base, so each descendant row comes back
                // already carrying its recomputed path.
                using (var updateReader = BuildChildrenSelect(folderId, path).ExecuteReader())
                {
                    while (updateReader.Read())
                    {
                        // Column 2 of the children query is ClientViewID. A descendant held by
                        // another client view (non-zero and not ours) stops the rename before any
                        // update runs.
                        int version = updateReader.GetInt32(2);
                        if (version != 0 && version != ClientViewId)
                            throw Fault.Build(FaultType.VersionError);

                        updateList.Add(new KeyValuePair<int, string>(updateReader.GetInt32(0), updateReader.GetString(1)));
                    }
                }

                // Path updates for the folder and all descendants go into one batch. The first
                // list entry is the folder's own PK, so it alone also gets the new Name.
                var batch = new Batch(Database);
                foreach (var element in updateList)
                {
                    var updateQuery = UpdateQueryBuilder.Create(FileReference, Database).
                       WithTerm(SystemFields.PK, OperationType.Equal, element.Key);
                    updateQuery.SetFieldValue(PathField, Database.Escape(element.Value));
                    // id holds the folder's PK from column 0, not the folderId argument, so the
                    // comparison matches the PK values stored in updateList.
                    if (element.Key == id)
                       updateQuery.SetFieldValue(NameField, updateQuery.Escape(newName));
                    batch.AddQuery(updateQuery);
                }
                batch.Execute(null, IsolationLevel.Unspecified);

                // Only the renamed folder id is listed for check-in, under the Files group id.
                var operationInfo = new PacketOperationInfo();
                operationInfo.Objects.Add(FileReference.Key.Id, new HashSet<int> { folderId });
                // Check-in runs on a cloned gateway and is disposed with it; the result is
                // searched for the Files group and then for the folder.
                using (var databaseGateway = Database.Clone())
                {
                    var updatedGroups = new DesktopCheckInGateway(databaseGateway, Session).CheckIn(operationInfo, changelistComment);
                    if (updatedGroups != null)
                    {
                        var fileGroup = updatedGroups.FirstOrDefault(g => g.GroupId == FileReference.Key.Id);
                        if (fileGroup != null)
                        {
                            var updatedFolder = fileGroup.Objects.FirstOrDefault(ro => ro.Key.Id == folderId);
                            if (updatedFolder != null)
                            {
                                return updatedFolder;
                            }
                        }
                    }
                }
                // Reached when check-in returns nothing, or returns no Files group or no entry for
                // the folder.
                throw Fault.Build(FaultType.Unknown);
            }
        }

        /// <summary>
        /// Copies one file object, gives the copy a path built from its parent folder, checks it
        /// in, optionally attaches a signature, and returns the freshly loaded copy. It returns
        /// null when the reference is not the Files group or when the copy produced nothing.
        /// </summary>
        public ReferenceDataObject DuplicateFile(CopyObjectsParameters parameters)
        {
            ReferenceGateway gateway = new ReferenceGateway(Database, Session, parameters.ReferenceId);
            // Only objects of the Files system group are handled; other references return null
            // without copying.
            if (gateway.Group.Key.Guid != SystemParameterGroups.Files)
                return null;

            CopyObjectsResult copyResult = gateway.CreateCopy(parameters);

            if (copyResult == null)
                return null;

            // Copies are grouped by reference id. Only the first copy for this reference is
            // processed further.
            if (!copyResult.CopiedObjectsByReference.TryGetValue(parameters.ReferenceId, out var copiedFiles))
                return null;

            ReferenceDataObject file = copiedFiles.FirstOrDefault();
            if (file == null)
                return null;
            // The copy needs its Path recomputed from its parent folder before check-in, so that
            // check-in stores the right location.
            UpdateFilePath(file.Key.Id);

            PacketOperationInfo operationInfo = new PacketOperationInfo();
            operationInfo.AddObject(parameters.ReferenceId, file.Key.Id);

            // The trailing true is passed into this CheckIn overload together with the
            // comment-based parameters. The returned groups are not used.
            var checkInParameters = new CheckInParameters(parameters.Comment);
            using (var databaseGateway = Database.Clone())
                new DesktopCheckInGateway(databaseGateway, Session).CheckIn(operationInfo, checkInParameters, true);

            var signatureGateway = new SignatureGateway(this);
            SignatureTypeGateway signatureTypeGateway = new SignatureTypeGateway(this);
            // The signature step is skipped when no signature type exists for this fixed key.
            SignatureType signatureType = signatureTypeGateway.GetSignatureType(new GuidKey(new Guid("bf43c1be-022c-4236-a7ce-8db12ea73d09")));
            if (signatureType != null)
            {
                // The signature targets the version of the copy returned by CreateCopy, which
                // comes from before check-in.
                Signature signature = new Signature
                {
                    ObjectId = file.Key.Id,
                    ObjectVersion = file.Version,
                    ReferenceId = parameters.ReferenceId,
                    TypeId = signatureType.Key.Id,
                    Resolution = Strings.Texts.DublicateSignatureResolution,
                    UserId = UserId,
                    State = SignatureState.New
                };
                signatureGateway.AddSignature(signature);
            }

            // Reloaded through the reference gateway, so the caller receives the record as stored
            // after the path update and check-in.
            DataLoadSettings settings = new DataLoadSettings(gateway.Group);
            return gateway.GetRecord(file.Key, settings);
        }

        /// <summary>
        /// Sets a file's Path to its parent folder's Path plus a backslash plus its own Name,
        /// falling back to the Name alone. Example: parent path "Projects\A" and name "spec.docx"
        /// give "Projects\A\spec.docx". The write is committed in its own DatabaseSession.
        /// </summary>
        public void UpdateFilePath(int fileId)
        {
            const string directoryAlias = "directoryAlias";
            const string fileAlias = "fileAlias";

            using (var databaseSession = new DatabaseSession(Database))
            {
                var databaseGateway = databaseSession.Database;
                var fileTable = FileReference.TableName;
                var pathField = FileReference.Parameters.Find(SystemFileReferenceFields.Path).FieldName;
                var nameField = FileReference.Parameters.Find(SystemFileReferenceFields.Name).FieldName;

                var query = SelectQueryBuilder.Create(fileTable, fileAlias, databaseSession.Database);
                query.AddField(databaseGateway.Naming.GetFieldName(directoryAlias, pathField));
                query.AddField(databaseGateway.Naming.GetFieldName(fileAlias, nameField));
                // Self-join of the files table: the "directoryAlias" row is the one whose ID
                // equals the file's ParentID.
                query.AddJoin(fileTable, directoryAlias, JoinType.Inner).JoinWithNoLock().On
                    .AddTerm(databaseGateway.Naming.GetFieldName(fileAlias, SystemFields.ParentID.EnumToString()), "=",
                        databaseGateway.Naming.GetFieldName(directoryAlias, SystemFields.ID.EnumToString()));
                // Filtered by the logical ID, not the PK.
                query.Where.AddTerm(databaseGateway.Naming.GetFieldName(fileAlias, SystemFields.ID.EnumToString()), "=",
                    fileId);

                // When the join finds no parent row, the file's own name is used as its path.
                string filePath = string.Empty;
                using (var reader = query.ExecuteReader())
                    if (reader.Read())
                    {
                        string pathFromFolder = reader.GetString(0);
                        string origenalName = reader.GetString(1);
                        // A blank parent path (whitespace counts) means the parent sits at the
                        // root, so the file's path is only its name. The separator here is always
                        // a literal backslash, unlike Path.DirectorySeparatorChar used by the
                        // recursive queries.
                        filePath = string.IsNullOrWhiteSpace(pathFromFolder)
                            ? origenalName
                            : pathFromFolder + @"\" + origenalName;
                    }
                // Reached when the inner join found no parent row, or when the computed path is
                // empty; the path then falls back to the file's own Name.
                if (string.IsNullOrEmpty(filePath))
                {
                    var nameQuery = SelectQueryBuilder.Create(fileTable, fileAlias, databaseSession.Database);
                    nameQuery.AddField(databaseGateway.Naming.GetFieldName(fileAlias, nameField));
                    nameQuery.Where.AddTerm(databaseGateway.Naming.GetFieldName(fileAlias, SystemFields.ID.EnumToString()), "=",
                        fileId);
                    using (var reader = nameQuery.ExecuteReader())
                        if (reader.Read())
                            filePath = reader.GetString(0);
                }
                // The update works on raw table and field names through the gateway naming, not on
                // the parameter group, and it targets rows by ID, the same key used to read them.
                var updateQuery = UpdateQueryBuilder.Create(databaseGateway.Naming.GetTableName(fileTable), databaseGateway);
                updateQuery.SetFieldValue(databaseGateway.Naming.GetFieldName(pathField), updateQuery.Escape(filePath));
                updateQuery.Where.AddTerm(databaseGateway.Naming.GetFieldName(SystemFields.ID), "=", fileId);
                updateQuery.ExecuteNonQuery(false, IsolationLevel.Unspecified);

                // An explicit commit is made here; RenameFolder and MoveFolder do not call Commit
                // in their sessions.
                databaseSession.Commit();
            }
        }

        /// <summary>
        /// Moves a folder under a new parent, or to the root when newParentId is 0 or less, and
        /// rewrites its ParentID and the paths of it and its descendants. With needCheckIn it also
        /// checks the change in and returns the folder. It returns null when the folder already has
        /// that parent, or when needCheckIn is false.
        /// </summary>
        public ReferenceDataObject MoveFolder(int folderId, int newParentId, string changelistComment, bool needCheckIn = true)
        {
            using (var databaseSession = new DatabaseSession(Database))
            {
                AccessGateway accessGateway = new AccessGateway(this);

                SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(FileReference, "f", Database).
                 AddField("f", SystemFields.PK).
                 AddField("f", SystemFields.ParentID).
                 AddField("f", NameField).
                 AddField("f", SystemFields.AccessID);
                selectQuery.Where.AddTerm(SystemFields.ID, "=", folderId);
                selectQuery.Where.AddTerm("f", SystemFields.Deleted, "=", 0);
                // Client view 0 or the current one; reused for the folder, the new parent and the
                // children filters in the no-check-in branch.
                var possibleParents = new List<int>() { 0, ClientViewId };
                // With check-in, only this client view's ActualVersion 0 row with Type above 1 and
                // edit access qualifies. Without check-in, the published ActualVersion 1 row with
                // Status 0 and move access is used.
                if (needCheckIn)
                {
                    selectQuery.Where.AddTerm("f", SystemFields.ActualVersion, "=", 0);
                    selectQuery.Where.AddTerm("f", SystemFields.ClientViewID, "=", ClientViewId);
                    selectQuery.Where.AddTerm("f", SystemFields.Type, ">", 1);
                    accessGateway.AddAccessTerms(FileReference, "f", selectQuery, selectQuery.Where, AccessCommandId.ObjectEdit);
                }
                else
                {
                    selectQuery.Where.AddTerm("f", SystemFields.ActualVersion, "=", 1);
                    selectQuery.Where.AddOneOfTerm("f", SystemFields.ClientViewID, possibleParents);
                    selectQuery.Where.AddTerm("f", SystemFields.Type, ">", 0);
                    selectQuery.Where.AddTerm("f", SystemFields.Status, "=", 0);
                    accessGateway.AddAccessTerms(FileReference, "f", selectQuery, selectQuery.Where, AccessCommandId.ObjectMoving);
                }

                int id;
                string path;
                int oldAccessId;
                using (var reader = selectQuery.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new InvalidOperationException();

                    id = reader.GetInt32(0);
                    // Column 1 is the current ParentID. Moving to the same parent returns null
                    // before the self-move check and without any writes.
                    if (reader.GetInt32(1) == newParentId)
                        return null;
                    path = reader.GetString(2);
                    oldAccessId = reader.GetInt32(3);
                }
                // A folder cannot be its own parent; moves deeper into its own subtree are caught
                // while reading the children.
                if (newParentId == folderId)
                    throw Fault.Build(FaultType.MovingFolderIntoItselfError);

                // The variable path holds the folder Name from column 2. It becomes the whole new
                // path when the folder moves to the root.
                string newPath = path;
                bool baselined = false;
                int newAccessId = 0;
                // Only a positive parent id has a row to read; otherwise newPath stays the bare
                // name and newAccessId stays 0.
                if (newParentId > 0)
                {
                    selectQuery = SelectQueryBuilder.Create(FileReference, "f", Database).
                    AddField("f", PathField).
                    AddField("f", SystemFields.ClientViewID).
                    AddField("f", SystemFields.Type).
                    AddField("f", SystemFields.AccessID);
                    selectQuery.Where.AddTerm(SystemFields.ID, "=", newParentId);
                    if (needCheckIn)
                    {
                        var block = selectQuery.Where.AddBlock(LogicalOperatorType.Or);
                        // With check-in, the parent row is restricted by actual-version terms for
                        // this client view, grouped in an OR block.
                        ReferenceTermsBuilder.AddActualVersionTerms("f", block, ClientViewId);
                    }
                    else
                    {
                        selectQuery.Where.AddTerm("f", SystemFields.ActualVersion, "=", 1);
                        selectQuery.Where.AddOneOfTerm("f", SystemFields.ClientViewID, possibleParents);
                        selectQuery.Where.AddTerm("f", SystemFields.Type, ">", 0);
                        selectQuery.Where.AddTerm("f", SystemFields.Status, "=", 0);
                    }
                    using (var reader = selectQuery.ExecuteReader())
                    {
                        if (!reader.Read())
                            throw new InvalidOperationException();

                        // Example: parent path "Root\Docs" and folder name "Plans" give
                        // "Root\Docs\Plans" on Windows, where the separator is '\'.
                        newPath = reader.GetString(0) + Path.DirectorySeparatorChar + path;
                        // A parent of Type 1 held by this client view marks the move as baselined,
                        // which later pulls the chain of such ancestors into the check-in set.
                        baselined = reader.GetInt32(1) == ClientViewId && reader.GetInt32(2) == 1;
                        newAccessId = reader.GetInt32(3);
                    }
                }

                List<KeyValuePair<int, string>> updateList = new List<KeyValuePair<int, string>>();
                updateList.Add(new KeyValuePair<int, string>(id, newPath));
                // The children query is built on the new folder path. Its descendant IDs come back
                // as column 3, because ID is appended after PK, Path and ClientViewID.
                SelectQueryBuilder correctLocationsSelect = BuildChildrenSelect(folderId, newPath);
                correctLocationsSelect.AddField(Field("ID"));
                using (var reader = correctLocationsSelect.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int version = reader.GetInt32(2);
                        if (version != 0 && version != ClientViewId)
                            throw Fault.Build(FaultType.VersionError);
                        // A descendant whose ID equals the new parent means the target lies inside
                        // the moved folder, which would form a cycle.
                        if (reader.GetInt32(3) == newParentId)
                            throw Fault.Build(FaultType.MovingFolderIntoItselfError);

                        updateList.Add(new KeyValuePair<int, string>(reader.GetInt32(0), reader.GetString(1)));
                    }
                }

                var batch = new Batch(Database);
                foreach (var element in updateList)
                {
                    var updateQuery = UpdateQueryBuilder.Create(FileReference, Database);
                    updateQuery.SetFieldValue(PathField, updateQuery.Escape(element.Value));
                    // Only the moved folder's own row gets the new ParentID; descendants keep
                    // their parents and just get new paths.
                    if (element.Key == id)
                        updateQuery.SetFieldValue(SystemFields.ParentID, newParentId);
                    updateQuery.Where.AddTerm(SystemFields.PK, "=", element.Key);
                    batch.AddQuery(updateQuery);
                }

                var objectIds = new HashSet<int> { folderId };
                var operationInfo = new PacketOperationInfo();
                operationInfo.Objects.Add(FileReference.Key.Id, objectIds);

                // Collects newParentId and its ancestors that are Type 1, ActualVersion 0 rows of
                // this client view, walking up through ParentID, and adds their IDs to the
                // check-in set.
                if (baselined)
                {
                    var updatedFoldersSelect = SelectQueryBuilder.Create(Table("_FolderTree", true), Database).
                    AddField(Field("ID"));
                    updatedFoldersSelect.RecursiveQuery = new CTEQueryBuilder(
                        updatedFoldersSelect.TableName, updatedFoldersSelect);
                    updatedFoldersSelect.RecursiveQuery.AddField(Field("ID"));
                    updatedFoldersSelect.RecursiveQuery.AddField(Field("ParentID"));
                    var recursiveChild = updatedFoldersSelect.RecursiveQuery.RecursiveUnion.AddSelect(FileReference);
                    recursiveChild.AddField(SystemFields.ID);
                    recursiveChild.AddField(SystemFields.ParentID);
                    // Anchor of the recursion: the new parent row itself, if it meets the three
                    // conditions below.
                    recursiveChild.Where.AddTerm(SystemFields.ID, "=", newParentId);
                    recursiveChild.Where.AddTerm(SystemFields.ActualVersion, "=", 0);
                    recursiveChild.Where.AddTerm(SystemFields.ClientViewID, "=", ClientViewId);
                    recursiveChild.Where.AddTerm(SystemFields.Type, "=", 1);
                    var recursiveParent = updatedFoldersSelect.RecursiveQuery.RecursiveUnion.AddSelect(FileReference, "parent");
                    recursiveParent.AddField("parent", SystemFields.ID);
                    recursiveParent.AddField("parent", SystemFields.ParentID);
                    // Each step joins the next row whose ID equals the ParentID of a row already
                    // collected. The walk stops at the first ancestor that fails the conditions.
                    recursiveParent.AddTemporaryTableJoin("_FolderTree", "child", JoinType.Inner).On
                        .AddTerm("child", "ParentID", "=", "parent", SystemFields.ID);
                    recursiveParent.Where.AddTerm("parent", SystemFields.ActualVersion, "=", 0);
                    recursiveParent.Where.AddTerm("parent", SystemFields.ClientViewID, "=", ClientViewId);
                    recursiveParent.Where.AddTerm("parent", SystemFields.Type, "=", 1);

                    using (var reader = updatedFoldersSelect.ExecuteReader())
                        while (reader.Read())
                            objectIds.Add(reader.GetInt32(0));

                    // A baselined move must add at least the new parent to the set; finding
                    // nothing besides the folder itself is treated as an invalid state.
                    if (objectIds.Count == 1)
                        throw new InvalidOperationException();
                }

                // An AccessID equal to the folder's own id is left as it is. Otherwise, when the
                // folder's access object differs from the new parent's (0 at the root), an access
                // update batch is appended.
                if (oldAccessId != folderId && oldAccessId != newAccessId)
                {
                    batch.AddBatch(AccessGatewayQueries.BuildAccessObjectUpdateBatch(accessGateway,
                        FileReference, null, folderId, oldAccessId, newAccessId));
                }
                
                // Path, parent and access updates all run in this single batch execution, after
                // every check above has passed.
                batch.Execute(null, IsolationLevel.Unspecified);

                if (needCheckIn)
                {
                    List<GroupObjects<ReferenceDataObject>> updatedGroups;
                    using (var databaseGateway = Database.Clone())
                    {
                        updatedGroups = new DesktopCheckInGateway(databaseGateway, Session).CheckIn(operationInfo, changelistComment);
                    }
                    if (updatedGroups != null)
                    {
                        var fileGroup = updatedGroups.FirstOrDefault(g => g.GroupId == FileReference.Key.Id);
                        // Check-in must return exactly as many Files objects as were sent, the
                        // folder plus any baselined ancestors; otherwise this falls through to the
                        // Unknown fault.
                        if (fileGroup != null && fileGroup.Objects.Count == objectIds.Count)
                        {
                            var updatedFolder = fileGroup.Objects.FirstOrDefault(ro => ro.Key.Id == folderId);
                            if (updatedFolder != null)
                            {
                                return updatedFolder;
                            }
                        }
                    }
                    throw Fault.Build(FaultType.Unknown);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Records one FilesHistory row for each requested file id, with timestamp, host, client
        /// address, local path, file name and XML description. A single id is sent to the one-row
        /// overload; several ids go into one multi-row insert.
        /// </summary>
        public void UpdateFileDownloadHistory(int[] fileIds)
        {
            // A null or empty id array writes nothing.
            if (fileIds.IsNullOrEmpty())
            {
                return;
            }

            var clientViewsGateway = new ClientViewsGateway(Database, Session);
            string workingFolder = clientViewsGateway.GetWorkingFolder();

            var valuesDescription = GetFilesPaths(fileIds, workingFolder);
            // The one-row path skips the multi-row builder. If the id had no matching path row,
            // TryGetValue leaves the tuple at its default, so null strings are passed on.
            if (fileIds.Length == 1)
            {
                valuesDescription.TryGetValue(fileIds[0], out var valuesDescription2);
                UpdateFileDownloadHistory(fileIds[0], valuesDescription2.LocalPath, valuesDescription2.FileName, valuesDescription2.DescriptionXml);
                return;
            }

            using (var databaseSession = new DatabaseSession(Database))
            {
                var query = new InsertMultipleRowsQueryBuilder(SystemTables.FilesHistory, Database, 9, 4);
                query.AddField(Fields.FilesHistory.FileID);
                query.AddField(Fields.FilesHistory.ClientViewID);
                query.AddField(Fields.FilesHistory.Timestamp);
                query.AddField(Fields.FilesHistory.HostID);
                query.AddField(Fields.FilesHistory.ClientAddress);
                query.AddField(Fields.FilesHistory.LocalPath);
                query.AddField(Fields.FilesHistory.FileName);
                query.AddField(Fields.FilesHistory.Description);

                // The timestamp is escaped once, so all rows of one call share the same time
                // value.
                var timestamp = query.Escape(DateTime.Now);
                foreach (int id in fileIds)
                {
                    // Ids without a published path row get the default tuple, and their three text
                    // columns are built from null strings. A repeated id in fileIds produces
                    // repeated rows.
                    valuesDescription.TryGetValue(id, out var valueDescription);
                    query.AddRow(
                        id, ClientViewId, timestamp, Session.HostId,
                        query.Escape(Session.IpAddress), query.Escape(valueDescription.LocalPath), query.Escape(valueDescription.FileName),
                        query.Escape(valueDescription.DescriptionXml));
                }

                query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
            }
        }

        /// <summary>
        /// Inserts one FilesHistory row. workingFolder goes into LocalPath as given, and the time
        /// is taken at the moment of the call.
        /// </summary>
        public void UpdateFileDownloadHistory(int fileId, string workingFolder, string fileName, string xmlDescription)
        {
            using (var databaseSession = new DatabaseSession(Database))
            {
                var query = InsertQueryBuilder.Create(SystemTables.FilesHistory, Database);
                query.SetFieldValue(Fields.FilesHistory.FileID, fileId);
                query.SetFieldValue(Fields.FilesHistory.ClientViewID, ClientViewId);
                query.SetFieldValue(Fields.FilesHistory.Timestamp, query.Escape(DateTime.Now));
                query.SetFieldValue(Fields.FilesHistory.HostID, Session.HostId);
                query.SetFieldValue(Fields.FilesHistory.ClientAddress, query.Escape(Session.IpAddress));
                query.SetFieldValue(Fields.FilesHistory.LocalPath, query.Escape(workingFolder));
                query.SetFieldValue(Fields.FilesHistory.FileName, query.Escape(fileName));
                query.SetFieldValue(Fields.FilesHistory.Description, query.Escape(xmlDescription));
                query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
            }
        }

        /// <summary>
        /// Logs downloads identified by file key rather than by file id. Every row stores FileID 0
        /// together with the key, and the download path is split into LocalPath and FileName.
        /// </summary>
        public void UpdateFileKeyDownloadHistory(FileKeyDownloadInfo[] fileKeys)
        {
            if (fileKeys.IsNullOrEmpty())
            {
                return;
            }

            using (var databaseSession = new DatabaseSession(Database))
            {
                var query = new InsertMultipleRowsQueryBuilder(SystemTables.FilesHistory, Database, 9, 4);
                query.AddField(Fields.FilesHistory.FileID);
                query.AddField(Fields.FilesHistory.ClientViewID);
                query.AddField(Fields.FilesHistory.Timestamp);
                query.AddField(Fields.FilesHistory.HostID);
                query.AddField(Fields.FilesHistory.Description);
                // The field order here differs from the other multi-row insert; the values in
                // AddRow below must follow this order exactly.
                query.AddField(Fields.FilesHistory.FileKey);
                query.AddField(Fields.FilesHistory.ClientAddress);
                query.AddField(Fields.FilesHistory.LocalPath);
                query.AddField(Fields.FilesHistory.FileName);

                var timestamp = query.Escape(DateTime.Now);
                foreach (FileKeyDownloadInfo fileKey in fileKeys)
                {
                    // The XML description is built from the session's IP and MAC addresses and the
                    // full download path.
                    string xmlDescription = XmlHelper.SerializeWithoutNamespace(new DownloadsEventBaseXmlDescription(this.Session.IpAddress, this.Session.MacAddress, fileKey.DownloadPath));
                    GetPathAndFileName(fileKey.DownloadPath, out var path, out var fileName);
                    // The leading 0 fills FileID, since these rows are identified by FileKey
                    // instead.
                    query.AddRow(0, ClientViewId, timestamp, this.Session.HostId, query.Escape(xmlDescription), query.Escape(fileKey.FileKey),
                        query.Escape(this.Session.IpAddress), query.Escape(path), query.Escape(fileName));
                }
                query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
            }
        }

        public FilesDownloadLogReader CreateFileHistoryReader(LogLoadSettings settings)
        {
            return new FilesDownloadLogReader(settings, this);
        }

        /// <summary>
        /// Returns names from the raw Files table for one file server, limited to rows with a
        /// non-zero s_ParentID and s_ActualVersion 1.
        /// </summary>
        public List<string> GetStorageFilesNames(int fileServerId)
        {
           using (var databaseSession = new DatabaseSession(Database))
           {
               var query = SelectQueryBuilder.Create(Table(_filesTable), Database)
                 .AddField(Fields.Files.Name)
                 .WithTerm(Fields.Files.FileServerID, "=", fileServerId.ToString())
                 .WithTerm(Fields.Files.s_ParentID, "<>", 0)
                 .WithTerm(Fields.Files.s_ActualVersion, "=", 1);
               return query.ExecuteList<string>();
           }
        }

        /// <summary>
        /// Builds a recursive query over the descendants of folderId that returns PK, Path and
        /// ClientViewID for each. Path is recomputed from the given base path, not read from the
        /// stored column. Example: base "Root\New" gives "Root\New\a.txt" for a child file, and
        /// "Root\New\Sub\b" for file b inside child folder Sub.
        /// </summary>
        private SelectQueryBuilder BuildChildrenSelect(int folderId, string path)
        {
            SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(Table("_FileTree", true), Database);
            // The CTE's columns must match, in order, the five fields FillRecursiveSelect adds to
            // both the anchor and the recursive part: PK, ID, ActualVersion, ClientViewID, Path.
            selectQuery.RecursiveQuery = new CTEQueryBuilder(selectQuery.TableName, selectQuery);
            // The outer select exposes PK, Path and ClientViewID as columns 0, 1 and 2, which both
            // callers read by index.
            selectQuery.AddField(Field("PK"));
            selectQuery.AddField(Field("Path"));
            selectQuery.AddField(Field("ClientViewID"));
            selectQuery.RecursiveQuery.AddField(Field("PK"));
            selectQuery.RecursiveQuery.AddField(Field("ID"));
            selectQuery.RecursiveQuery.AddField(Field("ActualVersion"));
            selectQuery.RecursiveQuery.AddField(Field("ClientViewID"));
            selectQuery.RecursiveQuery.AddField(Field("Path"));
            var recursiveChild = selectQuery.RecursiveQuery.RecursiveUnion.AddSelect(FileReference, "f");
            // Anchor: direct children of the folder, with paths built from the escaped base path.
            recursiveChild.Where.AddTerm("f", SystemFields.ParentID, "=", folderId);
            FillRecursiveSelect(recursiveChild, "f", (string)selectQuery.Escape(path));
            var recursiveParent = selectQuery.RecursiveQuery.RecursiveUnion.AddSelect(FileReference, "child");
            // Recursive step: rows whose ParentID equals the ID of a row already in the tree, with
            // paths built from that parent's computed path.
            recursiveParent.AddTemporaryTableJoin("_FileTree", "parent", JoinType.Inner).On.
                AddTerm("parent", "ID", "=", "child", SystemFields.ParentID);
            FillRecursiveSelect(recursiveParent, "child", Field("parent", "Path"));

            // Recursion continues only below tree rows held by no client view (0) or by the
            // current one. A child of a row owned by another view is still returned, and then
            // trips the version check in the callers.
            recursiveParent.Where.AddOneOfTerm("parent", "ClientViewID", new int[] { 0, ClientViewId });

            return selectQuery;
        }

        /// <summary>
        /// Adds the five CTE columns to one part of the recursive query and filters it to
        /// normal-status rows. A row qualifies when it is published (ActualVersion 1) or an
        /// ActualVersion 0 copy held by some client view.
        /// </summary>
        private void FillRecursiveSelect(SelectQueryBuilder select, string alias, string path)
        {
            select.AddField(alias, SystemFields.PK);
            select.AddField(alias, SystemFields.ID);
            select.AddField(alias, SystemFields.ActualVersion);
            select.AddField(alias, SystemFields.ClientViewID);
            // Path = parent path + Path.DirectorySeparatorChar + Name, cast to string. The
            // separator is '\' on Windows and '/' on Linux.
            select.AddField(SysFunc.CastToString(
                SysFunc.Concat(path, (string)select.Escape(Path.DirectorySeparatorChar.ToString()), Field(alias, NameField))));
            select.Where.AddOneOfTerm(alias, SystemFields.Status, ReferenceDataObject.NormalStates);
            var block = select.Where.AddBlock(LogicalOperatorType.Or);
            block.AddTerm(alias, SystemFields.ActualVersion, "=", 1);
            var block2 = block.AddBlock(LogicalOperatorType.And);
            block2.AddTerm(alias, SystemFields.ActualVersion, "=", 0);
            block2.AddTerm(alias, SystemFields.ClientViewID, "<>", 0);
        }

        /// <summary>
        /// Maps each file id to its file name, local path and XML description for download history.
        /// It uses the ActualVersion 1 row's stored Path, prefixed with the working folder.
        /// </summary>
        private Dictionary<int, (string FileName, string LocalPath, string DescriptionXml)> GetFilesPaths(int[] fileIds, string workingFolder)
        {
            var updateResult = new Dictionary<int, (string FileName, string LocalPath, string DescriptionXml)>(fileIds.Length);
            var query = SelectQueryBuilder.Create(FileReference, Database)
                .AddField(SystemFields.ID)
                .AddField(PathField)
                .WithTerm(SystemFields.ActualVersion, OperationType.Equal, 1)
                .WithOneOfTerm(SystemFields.ID, fileIds);

            // DISTINCT removes only fully identical ID and Path pairs.
            query.Distinct = true;
            
            using (var databaseSession = new DatabaseSession(Database))
            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    int id = reader.GetInt32(0);
                    string rawValue = reader.GetString(1);
                    // Joins the working folder and the stored path, then splits the result so
                    // LocalPath keeps the folder part with its trailing separator.
                    string pathWithFileName = GetValidPathWithFileName(workingFolder, rawValue);
                    GetPathAndFileName(pathWithFileName, out var path, out var fileName);

                    string xmlDescription = XmlHelper.SerializeWithoutNamespace(new DownloadsEventBaseXmlDescription(this.Session.IpAddress, this.Session.MacAddress, pathWithFileName));
                    updateResult.Add(id, (fileName, path, xmlDescription));
                }
            }
            
            return updateResult;
        }

        /// <summary>
        /// Prefixes objectName with workingFolder using the folder's own separator and normalises
        /// the whole result to it. Example: "/home/u/work/" and "Docs\a.txt" give
        /// "/home/u/work/Docs/a.txt"; "C:\Work\" and "Docs/a.txt" give "C:\Work\Docs\a.txt".
        /// </summary>
        private static string GetValidPathWithFileName(string workingFolder, string objectName)
        {
            string pathWithNewName;
            if (string.IsNullOrEmpty(workingFolder))
            {
                // With no working folder, the stored path is used as it is.
                pathWithNewName = objectName;
            }
            else if (workingFolder.Contains(_linuxDelimeter))
            {
                // '/' is checked first, so a folder containing both separators is treated as
                // Linux. Trailing slashes are trimmed so exactly one separator joins the parts.
                pathWithNewName = String.Format("{0}{1}{2}", workingFolder.TrimEnd(_linuxDelimeter), _linuxDelimeter, objectName).Replace(_windowsDelimeter, _linuxDelimeter);
            }
            else if (workingFolder.Contains(_windowsDelimeter))
            {
                pathWithNewName = String.Format("{0}{1}{2}", workingFolder.TrimEnd(_windowsDelimeter), _windowsDelimeter, objectName).Replace(_linuxDelimeter, _windowsDelimeter);
            }
            else
            {
                // A working folder with no separator at all, such as "work", is ignored and only
                // objectName is returned.
                pathWithNewName = objectName;
            }

            return pathWithNewName;
        }

        /// <summary>
        /// Splits a path into its folder part (ending with the separator) and the last segment.
        /// Example: "C:\Work\a.txt" gives path "C:\Work\" and fileName "a.txt". A null, empty or
        /// separator-free input leaves both outputs empty.
        /// </summary>
        private static void GetPathAndFileName(string pathWithFileName, out string path, out string fileName)
        {
            path = string.Empty;
            fileName = string.Empty;
            if (!String.IsNullOrEmpty(pathWithFileName))
            {
                // Backslash is tried first: "/x/y\z.txt" splits at '\' into "/x/y\" and "z.txt".
                // Only the first separator found is used.
                foreach (var delimeter in new[] { _windowsDelimeter, _linuxDelimeter })
                {
                    if (pathWithFileName.Contains(delimeter))
                    {
                        fileName = pathWithFileName.Split(delimeter).Last();
                        // The path is the input minus the file name, so a trailing separator
                        // stays. An input ending in a separator gives an empty fileName and the
                        // whole input as path.
                        path = pathWithFileName.Substring(0, pathWithFileName.Length - fileName.Length);
                        break;
                    }
                }
            }
        }
    }
}
