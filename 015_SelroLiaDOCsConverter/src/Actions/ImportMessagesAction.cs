/*
 * Imports messages and tasks from a legacy SQL Server source database into the destination
 * reference, creating one object per outgoing message and one per recipient copy. ImportObjects
 * loads the destination classes and every user's mail folders, then calls CreateAllMessages.
 * CreateAllMessages installs a helper SQL function in the source, reads outgoing rows through
 * CreateOutMessages and recipient rows through CreateInMessages, and turns the Recipients pairs
 * gathered by the latter into links. It finally attaches linked documents and objects in
 * CreateLinkToObjects. Source columns are mapped onto destination parameters by name through
 * MailFields and SetFieldValue, and source rows whose Guid already exists in the destination are
 * only registered in the import context, not rebuilt.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

using SelroLia.DOCs.Converter;
using SelroLia.DOCs.Converter.Legacy;
using static SelroLia.DOCs.Converter.Legacy.LegacyGroups;
using SelroLia.DOCs.Converter.Properties;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.Database;
using System.Data.Common;

namespace SelroLia.DOCs.Converter.Actions
{
    /// <summary>
    /// Overrides PrepareQueries and ImportObjects of the base reference-object import, replacing
    /// generic row reading with message-specific queries, folder placement and link creation.
    /// </summary>
    class ImportMessagesAction : ImportRefrenceObjectsAction
    {
        public ImportMessagesAction(DatabaseGateway sourceDatabase, int sourceRefrence, Guid sourceGroupGuid, string caption, ImportContext context, bool objectAccess, Guid destinationGuid)
            : base(sourceDatabase, sourceRefrence, sourceGroupGuid, caption, context, objectAccess, destinationGuid, 1)
        {
        }

        /// <summary>
        /// Set in ImportObjects to the classes of the destination message group and read by
        /// GetClass.
        /// </summary>
        private ReferenceClassesInfo _classes = null;

        /// <summary>
        /// Resolved in ImportObjects from the class Guids in FolderTypes. CreateInMessages and
        /// CreateOutMessages dereference messageClass and taskClass for every row with a class
        /// column, so ImportObjects must assign them before any rows are read.
        /// </summary>
        private ClassObject messageClass = null;
        private ClassObject taskClass = null;
        private ClassObject noteClass = null;
        private ClassObject notificationClass = null;

        /// <summary>
        /// Pairs of message Guid and source recipient id, filled by CreateInMessages and consumed
        /// after both message passes in CreateAllMessages, where each pair becomes a recipient link
        /// on the matching new object.
        /// </summary>
        private List<MessageRecipient> Recipients = new List<MessageRecipient>();

        /// <summary>
        /// Resolves a source column name to a destination parameter Guid through MailFields,
        /// ignoring case. Names with no mapping give Guid.Empty and are dropped silently, so
        /// unmapped columns such as Store or MemoID never reach the record.
        /// </summary>
        virtual public void SetFieldValue(ReferenceDataObject record, ParameterGroupCollection groups, string field, object value)
        {
            Guid parameterGuid = MailFields.GetGuid(field);
            if (parameterGuid != Guid.Empty)
            {
                // The Name parameter keeps only the first line of the value: "Report\r\nDetails"
                // is cut at index 6 to "Report". A value without CRLF passes through unchanged.
                if (parameterGuid == new Guid("046E3497-D807-4449-9EB5-94D42819F151"))
                {
                    int pos = value.ToString().IndexOf("\r\n");
                    if (pos > -1)
                    {
                        value = value.ToString().Substring(0, pos);
                    }
                }
                // Delegates to the Guid overload, which looks up the parameter in the destination
                // groups.
                SetFieldValue(record, groups, parameterGuid, value);
            }
        }

        /// <summary>
        /// Looks up the parameter definition for the Guid in the destination groups via
        /// GetParameter. Nothing is added when the Guid is empty or the groups have no such
        /// parameter.
        /// </summary>
        virtual public void SetFieldValue(ReferenceDataObject record, ParameterGroupCollection groups, Guid guid, object value)
        {
            if (guid != Guid.Empty)
            {

                ParameterInfo parameter = GetParameter(groups, guid);
                if (parameter != null)
                {
                    // The search compares ParameterId with the positive parameter id. A Parameter
                    // is added only when that search finds nothing, and the added one carries the
                    // negated id used throughout this file for destination keys.
                    if (record.Parameters.Find(Parameter => Parameter.ParameterId == parameter.Key.Id) == null)
                    {
                        record.Parameters.Add(new Parameter(-parameter.Key.Id, value));
                    }
                }
            }
        }

        /// <summary>
        /// Counts rows of a source table through OldDatabase. The result is used only as the
        /// progress total before each read loop.
        /// </summary>
        private int GetObjectsCount(string keyField, string tableName)
        {
            OldDatabase q = new OldDatabase(_sourceDatabase);
            return q.GetObjectsCount(keyField, tableName);
        }

        /// <summary>
        /// Describes the source layout as a master query on MessageInfo with one linked detail
        /// query on MessageRecipient, returned as a GroupDocs11 tree. The destination parameter
        /// group looked up first is not used further in this method.
        /// </summary>
        protected override GroupDocs11 PrepareQueries(LegacyGroup SourceGroup, int HasParameter, ReferenceGateway referenceGateway, ParameterGroupCollection groups, int parentId)
        {
            var _destParameterGroup = groups.Find(SourceGroup.NewGuid);

            GroupDocs11 ParPlaces = new GroupDocs11();
            ParPlaces.hasManyGroups = 1;
            // ParTableID comes from the legacy group id of the source group; the detail query
            // below stores it as its MasterTableID.
            ParPlaces.ParTableID = GetOldGroupID(SourceGroup.OldGuid);
            ParPlaces.TableName = "[MessageInfo]";
            ParPlaces.KeyField = "MessageID";
            ParPlaces.MasterField = "MessageID";
            ParPlaces.MasterTableID = 0;
            ParPlaces.TableType = 3;
            ParPlaces.ObjID = SourceGroup;
            ParPlaces.hasParent = 0;

            ParPlaces.ClearSelect();


            // Columns are aliased to the names the import recognises, such as guidPK, refrencePK,
            // s_AuthorID and pn_s_ClassID. MessageType 3 maps to class 3 and every other type to
            // 1.
            ParPlaces.Select = @"
SELECT [rowguid] guidPK, [MessageID] refrencePK, [SenderID], [AuthorID] s_AuthorID, [MessageText] Name, [MessageText] Contents, [SentDate] s_CreationDate,
case when [MessageType] = 3 then 3 else 1 end pn_s_ClassID, [Urgent] Importance, [Store], [MainRecipient],
ISNull([PrevMessageID],0) s_ParentID, [Deleted], [MessageRecipients], [AttachedFiles], [InformUsers], [NoteText], [MessageComplete], [Description], 
user.UserFullName [From], Case When (Select Count (DocID) from AttachedDoc Where MessageID = Mi.MessageID  
UNION 
Select Count (RefrenceID) From AttachedRefObject Where MessageID = Mi.MessageID ) HaveObjects
FROM [dbo].[MessageInfo] Mi
WHERE isNull(Deleted,0) = 0 join UserStruct user ON user.UserID = AuthorID ";
            ParPlaces.hasQueryParameter = 0;

            // The detail description has hasQueryParameter set and a {0} placeholder in its WHERE
            // clause for a MessageID, and is keyed to the master through MessageID.
            GroupDocs11 ParPlaces_Data = new GroupDocs11();

            ParPlaces_Data.hasManyGroups = 0;
            ParPlaces_Data.hasParent = 0;
            ParPlaces_Data.hasQueryParameter = 1;
            ParPlaces_Data.KeyField = "MessageID";
            ParPlaces_Data.MasterField = "MessageID";
            ParPlaces_Data.MasterTableID = ParPlaces.ParTableID;
            // Looks up the legacy group for message recipients by its two Guids and the
            // MessageInfo old-group Guid; its old Guid then gives the detail ParTableID.
            ParPlaces_Data.ObjID = _legacyGroups.FindNew(
                                new Guid("65897E1D-CFF8-48E5-9C64-0F4E9F580736"),
                                new Guid("2EE8C4D0-5095-4E21-A2F5-04902DBCE244"),
                                OldGroupsGuid.MessageInfo);
            ParPlaces_Data.ParTableID = GetOldGroupID(ParPlaces_Data.ObjID.OldGuid);

            ParPlaces_Data.ClearSelect();
            ParPlaces_Data.Select = @"SELECT [rowguid] guidPK, [MessageID], [RecipientID], [FirstReadDate] ReadDate, 
case When isNull(ReadDate,0) = 0 then 0 else 1 end Read, [ControlDate], [IsCompleted], [CompleteDate], [CompleteText], [MemoID], [Mdeleted], [Execpercent], [PlanStartDate], [Description] 
FROM [dbo].[MessageRecipient] where [MessageID] = {0}";
            ParPlaces_Data.TableName = "MessageRecipient";
            ParPlaces_Data.TableType = 32;

            // Attaches the recipient description under the master, so the caller receives a
            // two-level tree whose root is the MessageInfo query.
            ParPlaces.LinkedParPlacesInfo.Add(ParPlaces_Data);

            return ParPlaces;
        }

        private ClassObject GetClass(Guid Type)
        {
            var cls = _classes.Classes.FirstOrDefault(g => g.Key.Guid == Type);
            return null;
        }

        /// <summary>
        /// Maps a source user id to the destination user id through the shared import context. The
        /// result is passed to MailUsers.GetFolderId to find that user's folders.
        /// </summary>
        private int FindNewUser(int OldUserId)
        {
            return _context.FindNewUser(OldUserId);
        }

        /// <summary>
        /// Values run from 0 consecutively, so ReplyOnMail is 1 and ReplyOnTask is 5. These
        /// integers are what is written to the LinkType parameter.
        /// </summary>
        enum MessageLinkType
        {
            NewMessageObject = 0,
            ReplyOnMail,
            ResendMail,
            AcceptTask,
            RejectTask,
            ReplyOnTask,
            ChangeTaskState,
            LinkToSentMail,
            LinkToSentTask,
            ResendTask
        }

        /// <summary>
        /// Empty 0, Accept 1, Reject 2, Execute 3, Complete 4. The TaskState column computed in the
        /// CreateInMessages query yields 4, 1, 3 or 0, which line up with Complete, Accept, Execute
        /// and Empty.
        /// </summary>
        enum TaskStates
        {
            Empty = 0,
            Accept,
            Reject,
            Execute,
            Complete
        }

        /// <summary>
        /// Class Guids. The first five identify the destination message classes looked up in
        /// ImportObjects, and the folder Guids identify folder classes; UserFolder keys each folder
        /// object by its class Guid, so these values are what GetFolderId is queried with.
        /// </summary>
        class FolderTypes
        {
            public static readonly Guid MessageBase = new Guid("1d055fcc-7d87-4708-98ca-d3eb75ac2152");
            public static readonly Guid Mail = new Guid("1eb39de6-52ec-4726-b6c3-5e7376118c3c");
            public static readonly Guid Task = new Guid("dbdd0f74-738d-4452-9c50-191b85bcc781");
            public static readonly Guid Note = new Guid("a624dab1-e92a-4f54-99ae-745b9f70853d");
            public static readonly Guid Notification = new Guid("8671f7a5-cc43-40e7-bb5b-3be29824cc22");

            public static readonly Guid FolderBase = new Guid("153b3847-7d93-4e7f-9b11-dfd50369c236");
            // Входящие
            public static readonly Guid FolderInboxTask = new Guid("DCB0E33E-33A9-489D-B807-9E14B426577B");
            /// <summary>
            /// Inbox folder class for mail, chosen by CreateInMessages when the recipient copy is
            /// not a task.
            /// </summary>
            public static readonly Guid FolderInboxMessage = new Guid("5F436BEF-D970-4217-AD74-37080ABDEBF5");
            // Исходящие
            public static readonly Guid FolderOutboxTask = new Guid("86DBE451-7653-48ED-990C-B50FE5AF84F4");
            /// <summary>
            /// Outbox folder class for mail, chosen by CreateOutMessages when the message is not a
            /// task.
            /// </summary>
            public static readonly Guid FolderOutboxMessage = new Guid("F0F0372D-0D19-487C-99F5-4A0085409DE7");
        }

        /// <summary>
        /// Static name-to-Guid table that translates source column aliases and fixed field names
        /// into destination parameter Guids.
        /// </summary>
        static class MailFields
        {
            class Field
            {
                public string Name;
                public System.Guid s_Guid;

                public Field(string name, System.Guid guid)
                {
                    Name = name;
                    s_Guid = guid;
                }
            }

            /// <summary>
            /// Filled once by the static constructor before the first GetGuid call and only read
            /// afterwards.
            /// </summary>
            private static List<Field> _map;

            private static void AddFieldInfo(string name, System.Guid guid)
            {
                _map.Add(new Field(name, guid));
            }

            /// <summary>
            /// Matching lowercases both sides, so a column read as "name" finds the "Name" entry.
            /// Unknown names return Guid.Empty, which callers treat as "no parameter".
            /// </summary>
            public static System.Guid GetGuid(string name)
            {
                // List.Find returns the first match. AddressString is registered twice, but Guid
                // parsing ignores case, so both entries hold the same value and the lookup result
                // is the same either way.
                Field field = _map.Find(f1 => f1.Name.ToLower() == name.ToLower());
                if (field != null)
                {
                    return field.s_Guid;
                }
                else
                {
                    return System.Guid.Empty;
                }
            }
            
            /// <summary>
            /// The list capacity of 50 is only an initial size; entries beyond it still fit.
            /// </summary>
            static MailFields()
            {
                _map = new List<Field>(50);

                AddFieldInfo("Name", new Guid("046E3497-D807-4449-9EB5-94D42819F151"));
                AddFieldInfo("Contents", new Guid("6274DBD4-DA35-4093-8D9A-8CD102E405C9"));
                AddFieldInfo("ReadDate", new Guid("F25E3357-282E-4FCC-BF26-CDCB80DE4415"));
                AddFieldInfo("Importance", new Guid("902B5AE9-4926-4BF3-ABF7-DBE72C46576F"));
                AddFieldInfo("From", new Guid("4B1C4E28-BD71-4BD5-8539-74F536FDC2EF"));
                AddFieldInfo("HaveObjects", new Guid("B8F3CB1A-D3DE-4FBB-9F91-FB0F75350333"));
                AddFieldInfo("SendTime", new Guid("BC266095-D631-441D-91F8-201CE6F0288E"));
                AddFieldInfo("ReceiveTime", new Guid("17C01B89-3458-47F1-A9C8-24750D5AA4B4"));
                AddFieldInfo("AddressString", new Guid("8e85ce0c-7670-4a52-9cd1-4c861e43406d"));
                AddFieldInfo("LinkType", new Guid("D0E3B4F3-5BDE-4E41-97CA-0C2C9DD04D93"));

                //  Task parameters
                AddFieldInfo("AddressString", new Guid("8E85CE0C-7670-4A52-9CD1-4C861E43406D"));
                AddFieldInfo("StartTime", new Guid("1AEC23F1-1376-4645-8C27-05421A0AB704"));
                AddFieldInfo("FinishTime", new Guid("8EF1CDD9-5213-4FFF-80A8-81004B9E9601"));
                AddFieldInfo("TaskState", new Guid("8EF7D46A-762F-4D9A-AF17-A9A5F428DA55"));
                AddFieldInfo("Percent", new Guid("694EE258-1186-4A97-A346-8C40E500E7E8"));
                AddFieldInfo("CheckRequired", new Guid("7C84E069-10F1-4062-A7C5-61B1E3E04B45"));
                AddFieldInfo("WorkflowWorkID", new Guid("A10F9A9F-571E-4AD4-9630-DA9A2A38FA65"));
                AddFieldInfo("Resolution", new Guid("C510E814-3298-41C7-9134-34FF56EBEE00"));
                AddFieldInfo("FileName", new Guid("918011D7-FF9E-4E0B-99A3-B72463E28B76"));
                AddFieldInfo("FileData", new Guid("44BF878B-FE2E-490C-A601-10AB8F0150F8"));

                // Holds the Guid of a related source message: the previous message for outgoing
                // rows and the original message for recipient copies.
                AddFieldInfo("LinkedMessageGuid", new Guid("978B5F8A-01EC-4E58-B24F-A4CF70E79972"));
            }
        }

        /// <summary>
        /// Records that source user _userID must be linked as a recipient of the object whose Guid
        /// is _mainMessage. The user id is kept as read from the source row.
        /// </summary>
        class MessageRecipient
        {
            public Guid _mainMessage = Guid.Empty;
            public int _userID = 0; 

            public MessageRecipient(Guid mainMessage, int userID)
            {
                _mainMessage = mainMessage;
                _userID = userID;
            }
        }

        /// <summary>
        /// Pairs a folder object with the Guid of its class, which is what UserFolder.GetFolder is
        /// searched by.
        /// </summary>
        class Folder
        {
            public Guid folderType;
            public ReferenceDataObject folder;
            public Folder(Guid FolderType, ReferenceDataObject Folder)
            {
                folderType = FolderType;
                folder = Folder;
            }
        }

        /// <summary>
        /// One destination user together with the mail folders found directly under that user's
        /// private folder.
        /// </summary>
        class UserFolder
        {
            public ReferenceDataObject user;
            public List<Folder> folders;

            public UserFolder(ReferenceDataObject User)
            {
                user = User;
                folders = new List<Folder>();
            }

            /// <summary>
            /// Returns the folder object whose class Guid equals folderType, or null when the user
            /// has no such folder.
            /// </summary>
            public ReferenceDataObject GetFolder(Guid folderType)
            {
                Folder folder = folders.Find(f => f.folderType == folderType);
                if (folder != null)
                    return folder.folder;
                else
                    return null;
            }

            /// <summary>
            /// Fills the folder list from the children of the user's private folder. The same
            /// DataLoadSettings instance is shared by every user in MailUsers.Load, which is why
            /// its state filter is reset here first.
            /// </summary>
            public void Load(ReferenceGateway MailGateway, DataLoadSettings messageloadSettings, ReferenceClassesInfo classes)
            {
                // With an empty state filter the private folder lookup is not limited to Normal
                // objects; Normal is added only afterwards, for the child enumeration.
                messageloadSettings.States.Clear();

                ReferenceDataObject privateFolder = MailGateway.GetPrivateFolder(user.Key.Id, messageloadSettings);
                messageloadSettings.States.Add(ReferenceDataObject.States.Normal);

                // Only the first child of each class is kept: if two children share class id 7,
                // the second is ignored. Children with class id 0 or less are skipped, as are
                // those whose class is not among the loaded classes.
                foreach (ReferenceDataObject obj in MailGateway.GetReferenceData(messageloadSettings, privateFolder.Key.Id, 0, false))
                {
                    if (obj.ClassId > 0 && folders.Find(f => f.folder.ClassId == obj.ClassId) == null)
                    {
                        ClassObject cls = classes.Classes.FirstOrDefault(g => g.Key.Id == obj.ClassId);
                        if (cls != null)
                        {
                            folders.Add(new Folder(cls.Key.Guid, obj));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads destination users and their mail folders once and answers folder and user-id
        /// lookups by user id or Guid for the message passes.
        /// </summary>
        class MailUsers
        {
            private DatabaseGateway _sourceDatabase;
            private ReferenceGateway _MailGateway;
            private ParameterGroupCollection _groups;
            /// <summary>
            /// Filled by Load. While it is empty, Load runs again on the next call.
            /// </summary>
            private List<UserFolder> _Users = new List<UserFolder>();
            private ReferenceClassesInfo _classes = null;

            /// <summary>
            /// Id of the Email parameter found in Load; it stays 0 when the matching group or field
            /// is absent.
            /// </summary>
            public int parametrID_Email = 0;
            private ParameterGroupsGateway _usersGateway = null;

            public MailUsers(ReferenceGateway MailGateway, ParameterGroupCollection groups, DatabaseGateway sourceDatabase, ReferenceClassesInfo classes)
            {
                _usersGateway = new ParameterGroupsGateway(MailGateway);

                _groups = groups;
                _sourceDatabase = sourceDatabase;
                _MailGateway = MailGateway;
                _classes = classes;
            }

            /// <summary>
            /// Reads the Users system group tree and every user in it, then loads each user's
            /// folders with settings built from the message groups. The guard makes repeated calls
            /// return at once after a successful load.
            /// </summary>
            public void Load()
            {
                if (_Users.Count == 0)
                {
                    GuidKey rootGroupKey = new GuidKey(0, SystemParameterGroups.Users);
                    ParameterGroupCollection tree = _usersGateway.GetParameterGroupTree(rootGroupKey, LoadChildParameterGroupsMode.All, true, true);
                    ReferenceGateway usersGateway = new ReferenceGateway(_usersGateway, tree.GetMasterGroup());

                    DataLoadSettings userloadSettings = new DataLoadSettings(tree);
                    userloadSettings.States.Add(ReferenceDataObject.States.Normal);

                    // This settings object is reused for every user's UserFolder.Load, which
                    // clears and sets its state filter each time.
                    DataLoadSettings messageloadSettings = new DataLoadSettings(_groups);
                    userloadSettings.TreeMode = DataLoadSettings.LoadTreeMode.Default;

                    // Scans the user group tree for the group with this Guid and takes the id of
                    // its Email field.
                    foreach (ParameterGroup e in tree)
                    {
                        if (e.Key.Guid == new Guid("1A78CC76-8DD0-4263-98E7-D6525813E89C"))
                        {
                            ParameterInfo param = e.Parameters.Find(Parameter => Parameter.FieldName == "Email");
                            if (param != null)
                            {
                                parametrID_Email = param.Key.Id;
                            }
                        }
                    }

                    // Each loaded user gets its own UserFolder, whose folders are read
                    // immediately, so the cost grows with the number of users.
                    foreach (ReferenceDataObject user in usersGateway.GetReferenceData(userloadSettings, -1, 0, false))
                    {
                        UserFolder userFolder = new UserFolder(user);
                        userFolder.Load(_MailGateway, messageloadSettings, _classes);
                        _Users.Add(userFolder);
                    }
                }
            }

            /// <summary>
            /// Returns null when the user Guid is unknown or the user lacks a folder of that class.
            /// </summary>
            public ReferenceDataObject GetFolder(Guid userGuid, Guid folderType)
            {
                UserFolder userFolder = _Users.Find(re => re.user.Key.Guid == userGuid);
                if (userFolder != null)
                {
                    return userFolder.GetFolder(folderType);
                }
                return null;
            }

            public ReferenceDataObject GetFolder(int userId, Guid folderType)
            {
                UserFolder userFolder = _Users.Find(re => re.user.Key.Id == userId);
                if (userFolder != null)
                {
                    return userFolder.GetFolder(folderType);
                }
                return null;
            }

            /// <summary>
            /// Returns 0 when no folder is found. Callers negate the result into ParentId, so a
            /// missing folder gives a ParentId of 0.
            /// </summary>
            public int GetFolderId(int userId, Guid folderType)
            {
                var folder = GetFolder(userId, folderType);
                if (folder != null)
                {
                    return folder.Key.Id;
                }
                else
                {
                    return 0;
                }

            }

            /// <summary>
            /// Returns null when no loaded user has that id.
            /// </summary>
            public UserFolder GetFolders(int userId)
            {
                return _Users.Find(re => re.user.Key.Id == userId);
            }

            public UserFolder GetFolders(Guid userGuid)
            {
                return _Users.Find(re => re.user.Key.Guid == userGuid);
            }

            /// <summary>
            /// Returns 0 when no loaded user has that Guid.
            /// </summary>
            public int GetUserID(Guid userGuid)
            {
                UserFolder userFolder = _Users.Find(re => re.user.Key.Guid == userGuid);
                if (userFolder != null)
                {
                    return userFolder.user.Key.Id;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Builds one destination object per recipient row of every non-deleted source message,
        /// placed in the recipient's inbox folder. It also queues recipient links in Recipients and
        /// returns only newly built objects.
        /// </summary>
        private List<ReferenceDataObject> CreateInMessages(LegacyGroup SourceGroup,
            GroupDocs11 ParPlaces,
            ReferenceGateway referenceGateway,
            ParameterGroupCollection groups,
            ReferenceClassesInfo classes,
            MailUsers mailUsers,
            bool raiseMessage,
            DataLoadSettings loadSettings)
        {
            List<ReferenceDataObject> dataObjects = new List<ReferenceDataObject>();

            // Destination id of the MessageType parameter, negated. Recipient copies get value 0
            // for it, while CreateOutMessages writes 1.
            int IsInbox = -GetParameterID(groups, new LegacyGroup(
                new Guid("3319EAFD-AE8B-471F-876C-C0272B7CF9F4"),
                new Guid("3319EAFD-AE8B-471F-876C-C0272B7CF9F4"),
                SystemParameterGroups.Messages, 0, SourceImport.auto),
                "MessageType");

            // Negated id of the link parameter group used for the author link on each object.
            int Outbox = -groups.Find(new Guid("302AB943-9392-4570-B9E8-5C28388609D2")).Key.Id;

            // Opens its own connection to the source on port 1433, separate from _sourceDatabase,
            // and disposes it when the read ends.
            using (SqlDatabaseGateway sgateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName,
                _sourceDatabase.UserName, _sourceDatabase.Password, 1433, 600))
            {
                using (DatabaseSession session = new DatabaseSession(sgateway))
                {


                    // One row per recipient joined to its message. Name falls back from the
                    // recipient description to the message description to the first 255 characters
                    // of the text. AddressString needs dbo.messageRecipientsToString, which
                    // CreateSqlFunction creates first. Column order matters: pn_s_ClassID and
                    // RecipientID come before SourceMessageGuid, so the class and recipient are
                    // already known when the folder is chosen.
                    string selectSql = @"SELECT R.[rowguid] guidPK, R.[RecipientID], R.[FirstReadDate] ReadDate, 
case When isNull(firstReadDate,0) = 0 then 0 else 1 end [Read], R.[ControlDate], 
case when R.[IsCompleted] = 1 then 4 when R.[IsCompleted] = -1 then 1 when R.[Execpercent] < 100 or R.[CompleteDate] is null then 3 else 0 end TaskState, 
case when [MessageType] = 3 then 3 else 1 end pn_s_ClassID, R.[CompleteDate] FullfillTime, R.ControlDate FinishTime, 
R.[CompleteText] Resolution, R.[FirstReadDate] StartTime, R.[MemoID], R.[Mdeleted], R.[Execpercent] [Percent], R.[PlanStartDate], 
case when IsNull(R.[Description],'')= '' then Mi.[Description] else R.[Description] end [Description], 
mi.[rowguid] SourceMessageGuid, mi.[SenderID], mi.[AuthorID] s_AuthorID, case when IsNull(R.[Description],'')= '' then 
case when IsNull(Mi.[Description],'')= '' then cast (mi.[MessageText] as nvarchar(255)) else Mi.[Description] end 
else R.[Description] end Name, mi.[MessageText] Contents, mi.[SentDate] s_CreationDate, mi.[Urgent] Importance, mi.[Store], 
mi.[MainRecipient], mi.[NoteText], mi.[MessageComplete], user1.UserFullName [From], 
((Select Count (DocID) from AttachedDoc Where MessageID = Mi.MessageID)
+ (Select Count (RefrenceID) from AttachedRefObject Where MessageID = Mi.MessageID)) HaveObjects, 
dbo.messageRecipientsToString(mi.MessageID) AddressString 
FROM [dbo].[MessageRecipient] R join [dbo].[MessageInfo] Mi on R.MessageID = Mi.MessageID join UserStruct user1 
ON user1.UserID = AuthorID WHERE isNull(Mi.Deleted,0) = 0 order by Mi.MessageID";

                    // Progress total counts MessageID values in MessageRecipient, matching the
                    // one-row-per-recipient shape of the query.
                    subTotalCount = GetObjectsCount("MessageID", "MessageRecipient");
                    subCaptionMessage = string.Format(Properties.Resources.ReadObjectsMessage, ParPlaces.Caption)
                        + Properties.Resources.CountMessage;
                    subCounter = 1;

                    DbDataReader sourceReader = null;

                    try
                    {
                        sourceReader = session.Database.ExecuteReader(selectSql, -1, "");

                        while (sourceReader.Read())
                        {
                            if (raiseMessage)
                            {
                                RaiseMessage(0, 0);
                            }

                            // Column 0 is the recipient row's Guid and column 1 is RecipientID in
                            // this query, so refrenceId holds the recipient id here.
                            Guid guid = sourceReader.GetGuid(0);
                            int refrenceId = sourceReader.GetInt32(1);

                            ReferenceDataObject oldMessage = null;

                            // A recipient row already present in the destination by Guid is not
                            // rebuilt. It is only registered in the context, and only when the
                            // context has no mapping for it yet.
                            oldMessage = FindDestinationObject(referenceGateway, loadSettings, guid);
                            if (oldMessage != null)
                            {
                                if (_context.FindNewObject(oldMessage.Key.Id, -SourceGroup.NewId, ImportedObjectType.Object) == 0)
                                {
                                    _context.RegisterCompleteImportedObject(
                                        new GuidKey(oldMessage.Key.Id, oldMessage.Key.Guid),
                                        -SourceGroup.NewId,
                                        -oldMessage.Key.Id,
                                        ImportedObjectType.Object);

                                }
                            }
                            else
                            {
                                // Each non-null column is dispatched by lowercased alias; anything
                                // without a dedicated branch goes to SetFieldValue and is kept
                                // only if MailFields maps it.
                                ReferenceDataObject dataObject = new ReferenceDataObject();
                                int i;
                                Guid sourceMessageGuid = Guid.Empty;
                                int recipientId = 0;
                                for (i = 0; i < sourceReader.FieldCount; i++)
                                {

                                    if (!sourceReader.IsDBNull(i))
                                    {
                                        string columnName = sourceReader.GetName(i).ToLower();
                                        if (columnName == "guidPK".ToLower())
                                        {
                                            dataObject.Key.Guid = sourceReader.GetGuid(i);
                                            guid = dataObject.Key.Guid;
                                        }
                                        else if (columnName == "RecipientID".ToLower())
                                        {
                                            recipientId = sourceReader.GetInt32(i);
                                        }
                                        else if (columnName == "SourceMessageGuid".ToLower())
                                        {
                                            // Places the copy in the recipient's inbox: task
                                            // copies go to the task inbox with ReplyOnTask (5),
                                            // others to the mail inbox with ReplyOnMail (1). The
                                            // source message Guid is stored as LinkedMessageGuid.
                                            sourceMessageGuid = sourceReader.GetGuid(i);
                                            int type = sourceReader.GetInt32(5);
                                            MessageLinkType messageLinkType = MessageLinkType.ReplyOnMail;
                                            Guid taskMailFolder;

                                            if (dataObject.ClassId == -taskClass.Key.Id)
                                            {
                                                taskMailFolder = FolderTypes.FolderInboxTask;
                                                messageLinkType = MessageLinkType.ReplyOnTask;
                                            }
                                            else
                                            {
                                                taskMailFolder = FolderTypes.FolderInboxMessage;
                                                messageLinkType = MessageLinkType.ReplyOnMail;
                                            }

                                            // The recipient id is mapped to the destination user
                                            // first; an unknown user or folder yields 0, so the
                                            // copy gets no parent folder.
                                            dataObject.ParentId = -mailUsers.GetFolderId(FindNewUser(recipientId), taskMailFolder);

                                            SetFieldValue(dataObject, groups, "LinkedMessageGuid",
                                                sourceMessageGuid);
                                            SetFieldValue(dataObject, groups, "LinkType",
                                                (int)messageLinkType);
                                        }
                                        else if (columnName == "refrencePK".ToLower())
                                        {
                                            dataObject.Key.Id = sourceReader.GetInt32(i);
                                        }
                                        else if (columnName == "pn_s_ClassID".ToLower())
                                        {
                                            // Class 3 (source MessageType 3) becomes the task
                                            // class, and every other value the mail class, both
                                            // negated.
                                            int type = sourceReader.GetInt32(i);
                                            dataObject.ClassId = type == 3 ? -taskClass.Key.Id : -messageClass.Key.Id;
                                        }
                                        else if (columnName == "s_AuthorID".ToLower())
                                        {
                                            // A non-zero author id also adds a link to the author
                                            // under the Outbox link parameter.
                                            dataObject.AuthorId = sourceReader.GetInt32(i);
                                            if (dataObject.AuthorId != 0)
                                            {
                                                dataObject.AddLink(Outbox, dataObject.AuthorId, false);
                                            }
                                        }
                                        else if (columnName == "s_CreationDate".ToLower())
                                        {
                                            dataObject.CreationDate = sourceReader.GetDateTime(i);
                                        }
                                        else if (columnName == "s_EditorID".ToLower())
                                        {
                                            dataObject.EditorId = sourceReader.GetInt32(i);
                                        }
                                        else if (columnName == "pn_s_EditDate".ToLower())
                                        {
                                            dataObject.EditDate = sourceReader.GetDateTime(i);
                                        }
                                        else if (columnName == "MessageRecipients".ToLower())
                                        {
                                        }
                                        else
                                        {
                                            SetFieldValue(dataObject, groups, columnName, sourceReader.GetValue(i));
                                        }
                                    }
                                }
                                // The MessageType parameter is added directly, not through
                                // SetFieldValue, with 0 marking a recipient copy.
                                if (IsInbox != 0)
                                {
                                    dataObject.Parameters.Add(new Parameter(IsInbox, 0));
                                }

                                dataObject.GroupId = -SourceGroup.NewId;
                                // Queues two recipient links for the user: one on this copy and
                                // one on the original outgoing message, which CreateAllMessages
                                // resolves once both passes have run.
                                if (recipientId > 0)
                                {
                                    Recipients.Add(new MessageRecipient(guid, recipientId));
                                    if(sourceMessageGuid != Guid.Empty)
                                        Recipients.Add(new MessageRecipient(sourceMessageGuid, recipientId));
                                }
                                
                                dataObjects.Add(dataObject);
                            }
                        }
                    }
                    finally
                    {
                        // The reader is closed in finally so an exception while building objects
                        // still releases it before the session and gateway are disposed.
                        if (sourceReader != null)
                        {
                            sourceReader.Close();
                        }
                    }
                }
            }
            return dataObjects;
        }

        /// <summary>
        /// Adds links from new message objects to the documents and reference objects attached to
        /// them in the source. Only objects in dataObjects are linked, so messages that already
        /// existed in the destination receive no links here.
        /// </summary>
        private void CreateLinkToObjects(LegacyGroup SourceGroup,
             GroupDocs11 ParPlaces,
             ReferenceGateway referenceGateway,
             ParameterGroupCollection groups,
             ReferenceClassesInfo classes,
            List<ReferenceDataObject> dataObjects,
            MailUsers mailUsers,
            bool raiseMessage)
        {
            // Destination ids of the Documents and Office documents system groups; when either is
            // positive, attached documents are read as well as attached reference objects.
            int parentIdDocument = new ParameterGroupsGateway(_groupsGateway).GetParameterGroup(SystemParameterGroups.Documents, true).Key.Id;
            int parentIdOffice = new ParameterGroupsGateway(_groupsGateway).GetParameterGroup(SystemParameterGroups.OfficeDocuments, true).Key.Id;
            
            // Negated id of the attachment link parameter; nothing is linked when its Key.Id is 0.
            int AttachedRefObj = -groups.Find(new Guid("29522760-518C-4C22-AA78-30551028D21D")).Key.Id;
            if (AttachedRefObj != 0)
            {
                using (SqlDatabaseGateway sgateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName,
                    _sourceDatabase.UserName, _sourceDatabase.Password, 1433, 600))
                {
                    using (DatabaseSession session = new DatabaseSession(sgateway))
                    {

                        // The CTE gathers attachments for both master messages and recipient rows,
                        // keyed by the rowguid of each, so recipient copies receive the same links
                        // as the original message.
                        string selectSql = @"with a as (Select m.rowguid, d1.ObjectID DocID, d1.RefrenceID from AttachedRefObject d1 join MessageInfo m on d1.MessageID = m.MessageID 
union all 
Select m.rowguid, d1.ObjectID DocID, d1.RefrenceID from AttachedRefObject d1 join MessageRecipient m on d1.MessageID = m.MessageID 
";
                        subTotalCount = GetObjectsCount("ObjectID", "AttachedRefObject");

                        if (parentIdDocument > 0 || parentIdOffice > 0)
                        {
                            // Document attachments carry RefrenceID 0, which later selects the
                            // document groups as candidate parents.
                            selectSql += @"union all 
Select m.rowguid, d1.DocID, 0 RefrenceID from AttachedDoc d1 join MessageInfo m on d1.MessageID = m.MessageID 
union all 
Select m.rowguid, d1.DocID, 0 RefrenceID from AttachedDoc d1 join MessageRecipient m on d1.MessageID = m.MessageID 
";
                            subTotalCount += GetObjectsCount("DocID", "AttachedDoc");
                        }
                        // Rows are ordered by RefrenceID and then DocID.
                        selectSql += ") select * from a order by RefrenceID,DocID";

                        // Progress caption with {0} for the total and {1} for the remaining count.
                        subCaptionMessage = " Регистрация связей сообщений и объектов системы " + 
                            " всего : {0} осталось {1}";
                        subCounter = 1;

                        DbDataReader sourceReader = null;

                        try
                        {
                            sourceReader = session.Database.ExecuteReader(selectSql, -1, "");

                            while (sourceReader.Read())
                            {
                                if (raiseMessage)
                                {
                                    RaiseMessage(0, 0);
                                }

                                // Rows with a null message Guid, object id or reference id are
                                // skipped.
                                if (!sourceReader.IsDBNull(0) && !sourceReader.IsDBNull(1) && !sourceReader.IsDBNull(2))
                                {
                                    Guid messageGuid = sourceReader.GetGuid(0);
                                    int oldRejister = sourceReader.GetInt32(1);
                                    int oldMessageId = sourceReader.GetInt32(2);
                                    int oldParrentId = 0;

                                    List<int> parrents = new List<int>();

                                    // RefrenceID 0 means a document: the object is looked for
                                    // under the Documents and Office documents groups. Otherwise
                                    // the old reference id is mapped to its new id and used as the
                                    // only parent.
                                    if (oldMessageId == 0)
                                    {
                                        if (parentIdDocument > 0)
                                        {
                                            parrents.Add(-parentIdDocument);
                                        }
                                        if (parentIdOffice > 0)
                                        {
                                            parrents.Add(-parentIdOffice);
                                        }
                                    }
                                    else
                                    {
                                        oldParrentId = _context.FindNewObject(oldMessageId, 0, ImportedObjectType.Object);
                                        if (oldParrentId != 0)
                                        {
                                            parrents.Add(-oldParrentId);
                                        }
                                    }

                                    // The link is added once for each parent under which the
                                    // context knows the object as imported. A document found under
                                    // both document groups is linked twice, once per group.
                                    foreach (var parentId in parrents)
                                    {
                                        int newId = _context.FindNewObject(oldRejister, parentId, ImportedObjectType.Object);
                                        if ( newId > 0)
                                        {
                                            // Regestered objects
                                            var message = dataObjects.Find(ro => ro.Key.Guid == messageGuid);
                                            if (message != null)
                                            {
                                                // The link uses the negated absolute value of the
                                                // attachment parameter id, the negated parent id and
                                                // the source object id.
                                                message.AddAnyReferenceLink(-Math.Abs(AttachedRefObj), 
                                                   parentId,
                                                    oldRejister, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (sourceReader != null)
                            {
                                sourceReader.Close();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops and recreates dbo.messageRecipientsToString in the source database, so the import
        /// needs rights to change that database. It must run before either message query, because
        /// both call the function.
        /// </summary>
        private void CreateSqlFunction()
        {
            using (SqlDatabaseGateway sgateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName,
                _sourceDatabase.UserName, _sourceDatabase.Password, 1433, 600))
            {
                using (DatabaseSession session = new DatabaseSession(sgateway))
                {

                    string dropSql = @"IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[messageRecipientsToString]') AND type in (N'FN', N'IF', N'TF', N'FS', N'FT')) 
DROP FUNCTION [dbo].[messageRecipientsToString]";

                    session.Database.ExecuteNonQuery(dropSql, -1, "");

                    // Concatenates recipient full names, each followed by ';'. Recipients "Ann"
                    // and "Bob" give "Ann;Bob;", and a recipient with no full name contributes
                    // ";;".
                    string createSql = @"create function dbo.messageRecipientsToString (@messageid int) 
RETURNS varchar(max) as 
BEGIN 
Declare @s varchar(max) 
set @s = '' 
select @s = @s + isnull(user2.UserFullName,';')+';' From [dbo].[MessageRecipient] R join UserStruct user2 ON user2.UserID = R.RecipientID 
where @messageid = R.MessageID 
RETURN @s 
END";

                    session.Database.ExecuteNonQuery(createSql, -1, "");
                }
            }
        }

        /// <summary>
        /// Runs the import steps in the order they depend on: helper function, outgoing messages,
        /// recipient copies, recipient links, then attachment links. It returns every newly built
        /// object.
        /// </summary>
        private List<ReferenceDataObject> CreateAllMessages(LegacyGroup SourceGroup,
            GroupDocs11 ParPlaces,
            ReferenceGateway referenceGateway,
            ParameterGroupCollection groups,
            ReferenceClassesInfo classes,
            MailUsers mailUsers,
            bool raiseMessage,
            DataLoadSettings loadSettings)
        {
            List<ReferenceDataObject> dataObjects = new List<ReferenceDataObject>();

            // A source group without a destination id takes the id of the configured destination
            // group, so GroupId and context registrations below are not 0.
            if (SourceGroup.NewId == 0)
            {
                SourceGroup.NewId = groups.Find(_destinationGroupGuid).Key.Id;
            }

            CreateSqlFunction();

            // Outgoing messages are built first so that recipient links queued by CreateInMessages
            // for the original message Guid can find their target in dataObjects.
            dataObjects.AddRange(CreateOutMessages(SourceGroup, ParPlaces, referenceGateway, groups, classes, mailUsers, raiseMessage, loadSettings));
            dataObjects.AddRange(CreateInMessages(SourceGroup, ParPlaces, referenceGateway, groups, classes, mailUsers, raiseMessage, loadSettings));

            // Negated id of the Recipients link parameter; recipient links are skipped entirely
            // when its Key.Id is 0.
            int Recipientss = -groups.Find(new Guid("6541D0AE-78A9-47A8-B476-51436CD79B7F")).Key.Id;
            if (Recipientss != 0)
            {
                foreach (var rel in Recipients)
                {
                    // Pairs whose message Guid is not among the new objects, such as messages that
                    // already existed, or whose user id is 0, are ignored. A message with several
                    // recipients receives one link per queued pair.
                    if (dataObjects.Find(f => f.Key.Guid == rel._mainMessage) != null && rel._userID != 0)
                        dataObjects.Find(f => f.Key.Guid == rel._mainMessage).AddLink(Recipientss, rel._userID, false);
                }
            }

            // Runs last, after every new object is in dataObjects, because attachment links are
            // added by finding the message there by Guid.
            CreateLinkToObjects(SourceGroup, ParPlaces, referenceGateway, groups, classes, dataObjects, mailUsers, raiseMessage);

            return dataObjects;
        }

        /// <summary>
        /// Builds one destination object per non-deleted source message, placed in the author's
        /// outbox folder. Rows whose Guid already exists in the destination are only registered in
        /// the context.
        /// </summary>
        private List<ReferenceDataObject> CreateOutMessages(LegacyGroup SourceGroup,
            GroupDocs11 ParPlaces,
            ReferenceGateway referenceGateway,
            ParameterGroupCollection groups,
            ReferenceClassesInfo classes,
            MailUsers mailUsers,
            bool raiseMessage,
            DataLoadSettings loadSettings)
        {
            int Outbox = -groups.Find(new Guid("302AB943-9392-4570-B9E8-5C28388609D2")).Key.Id;

            int isInbox = -GetParameterID(groups, new LegacyGroup(
                new Guid("3319EAFD-AE8B-471F-876C-C0272B7CF9F4"),
                new Guid("3319EAFD-AE8B-471F-876C-C0272B7CF9F4"),
                SystemParameterGroups.Messages, 0, SourceImport.auto),
                "MessageType");

            List<ReferenceDataObject> dataObjects = new List<ReferenceDataObject>();
            using (SqlDatabaseGateway sgateway = DatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName,
                _sourceDatabase.UserName, _sourceDatabase.Password, 1433, 600))
            {
                using (DatabaseSession session = new DatabaseSession(sgateway))
                {
                    // Name uses the description or else the first 255 characters of the text.
                    // s_ParentGuid is the rowguid of the message referenced by PrevMessageID, null
                    // when there is none.
                    string selectSql = @"SELECT mi.[rowguid] guidPK, mi.[MessageID] refrencePK, mi.[SenderID], mi.[AuthorID] s_AuthorID, 
case when IsNull(Mi.[Description],'')='' then cast (mi.[MessageText] as nvarchar(255)) else Mi.[Description] end Name, 
mi.[MessageText] Contents, mi.[SentDate] s_CreationDate, case when [MessageType] = 3 then 3 else 1 end pn_s_ClassID, 
[Urgent] Importance, [Store], [MainRecipient], (select rowguid From  MessageInfo Where MessageID = mi.PrevMessageID) s_ParentGuid, 
[Deleted], [MessageRecipients], [AttachedFiles], [InformUsers], [NoteText], [MessageComplete], [Description], user1.UserFullName [From],
((Select Count (DocID) from AttachedDoc Where MessageID = Mi.MessageID)
+ (Select Count (RefrenceID) from AttachedRefObject Where MessageID = Mi.MessageID)) HaveObjects, 
dbo.messageRecipientsToString(mi.MessageID) AddressString 
FROM [dbo].[MessageInfo] Mi join UserStruct user1 ON user1.UserID = AuthorID WHERE isNull(Deleted,0) = 0";

                    subCounter = 1;
                    subTotalCount = GetObjectsCount("MessageID", "MessageInfo");
                    subCaptionMessage = string.Format(Properties.Resources.ReadObjectsMessage, ParPlaces.Caption)
                        + Properties.Resources.CountMessage;

                    DbDataReader sourceReader = null;

                    try
                    {
                        sourceReader = session.Database.ExecuteReader(selectSql, -1, "");

                        while (sourceReader.Read())
                        {
                            if (raiseMessage)
                            {
                                RaiseMessage(0, 0);
                            }

                            // Column 0 is the message rowguid and column 1 the source MessageID,
                            // which is used as the key id when registering an existing object.
                            Guid guid = sourceReader.GetGuid(0);
                            int refrenceId = sourceReader.GetInt32(1);

                            ReferenceDataObject oldMessage = null;

                            oldMessage = oldMessage = FindDestinationObject(referenceGateway, loadSettings, guid);
                            if (oldMessage != null)
                            {
                                if (_context.FindNewObject(oldMessage.Key.Id, -SourceGroup.NewId, ImportedObjectType.Object) == 0)
                                {
                                    _context.RegisterCompleteImportedObject(
                                        new GuidKey(refrenceId, oldMessage.Key.Guid),
                                        -SourceGroup.NewId,
                                        -oldMessage.Key.Id,
                                        ImportedObjectType.Object);
                                }
                            }
                            else
                            {
                                ReferenceDataObject dataObject = new ReferenceDataObject();
                                int i;

                                for (i = 0; i < sourceReader.FieldCount; i++)
                                {
                                    if (!sourceReader.IsDBNull(i))
                                    {
                                        string columnName = sourceReader.GetName(i).ToLower();

                                        // Column handling mirrors CreateInMessages, with
                                        // outgoing-specific branches for the parent Guid, folder
                                        // choice and send dates.
                                        if (columnName == "guidPK".ToLower())
                                        {
                                            dataObject.Key.Guid = sourceReader.GetGuid(i);
                                        }
                                        else if (columnName == "refrencePK".ToLower())
                                        {
                                            dataObject.Key.Id = sourceReader.GetInt32(i);
                                        }
                                        else if (columnName == "s_ParentGuid".ToLower())
                                        {
                                            // The previous message's Guid is kept only as the
                                            // LinkedMessageGuid parameter, not as a parent in the
                                            // tree.
                                            Guid pGuIGuid = sourceReader.GetGuid(i);
                                            SetFieldValue(dataObject, groups, "LinkedMessageGuid", 
                                                pGuIGuid);
                                        }
                                        else if (columnName == "pn_s_ClassID".ToLower())
                                        {
                                            int type = sourceReader.GetInt32(i);
                                            dataObject.ClassId = type == 3 ? -taskClass.Key.Id : -messageClass.Key.Id;
                                        }
                                        else if (columnName == "s_AuthorID".ToLower())
                                        {
                                            // Besides the author link, this branch chooses the
                                            // outbox folder: the task outbox with ReplyOnTask when
                                            // ClassId already equals the task class id, otherwise
                                            // the mail outbox with ReplyOnMail.
                                            dataObject.AuthorId = sourceReader.GetInt32(i);
                                            if (dataObject.AuthorId != 0)
                                            {
                                                dataObject.AddLink(Outbox, dataObject.AuthorId, false);
                                            }
                                            
                                            MessageLinkType messageLinkType = MessageLinkType.ReplyOnMail;
                                            Guid taskMailFolder;

                                            if (dataObject.ClassId == -taskClass.Key.Id)
                                            {
                                                taskMailFolder = FolderTypes.FolderOutboxTask;
                                                messageLinkType = MessageLinkType.ReplyOnTask;
                                            }
                                            else
                                            {
                                                taskMailFolder = FolderTypes.FolderOutboxMessage;
                                                messageLinkType = MessageLinkType.ReplyOnMail;
                                            }

                                            // The author is mapped to the destination user before
                                            // the folder lookup; a missing user or folder leaves
                                            // ParentId at 0.
                                            dataObject.ParentId = -mailUsers.GetFolderId(FindNewUser(dataObject.AuthorId), taskMailFolder);
                                            SetFieldValue(dataObject, groups, "LinkType",
                                                (int)messageLinkType);
                                        }
                                        else if (columnName == "s_CreationDate".ToLower())
                                        {
                                            // The sent date fills the creation date and also
                                            // SendTime, ReceiveTime and ReadDate, so outgoing
                                            // messages appear read at the moment they were sent.
                                            dataObject.CreationDate = sourceReader.GetDateTime(i);
                                            SetFieldValue(dataObject, groups, "SendTime",
                                                sourceReader.GetValue(i));
                                            SetFieldValue(dataObject, groups, "ReceiveTime",
                                                sourceReader.GetValue(i));
                                            SetFieldValue(dataObject, groups, "ReadDate",
                                                sourceReader.GetValue(i));
                                        }
                                        else if (columnName == "s_EditorID".ToLower())
                                        {
                                            dataObject.EditorId = sourceReader.GetInt32(i);
                                        }
                                        else if (columnName == "pn_s_EditDate".ToLower())
                                        {
                                            dataObject.EditDate = sourceReader.GetDateTime(i);
                                        }
                                        else
                                        {
                                            SetFieldValue(dataObject, groups, columnName, sourceReader.GetValue(i));
                                        }
                                    }
                                }
                                // Outgoing messages get 1 for the MessageType parameter, against 0
                                // for recipient copies.
                                if (isInbox != 0)
                                {
                                    dataObject.Parameters.Add(new Parameter(isInbox, 1));
                                }

                                dataObject.GroupId = -SourceGroup.NewId;
                                dataObjects.Add(dataObject);
                            }
                        }
                    }
                    finally
                    {
                        if (sourceReader != null)
                        {
                            sourceReader.Close();
                        }
                    }
                }
            }
            return dataObjects;
        }

        /// <summary>
        /// Entry point for reading objects: loads the classes of the destination message group,
        /// resolves the class fields, loads users with their folders, and then delegates to
        /// CreateAllMessages.
        /// </summary>
        protected override List<ReferenceDataObject> ImportObjects(LegacyGroup SourceGroup,
            GroupDocs11 ParPlaces,
            ReferenceGateway referenceGateway,
            ParameterGroupCollection groups,
            bool raiseMessage,
            DataLoadSettings loadSettings)
        {
            // Classes come from the group with _legacyGroup's new Guid, which must exist in groups
            // before the Key.Id access.
            ReferenceClassesInfo classes = new ClassesGateway(_groupsGateway).GetReferenceClasses(groups.Find(_legacyGroup.NewGuid).Key.Id, true, false);
            MailUsers mailUsers = new MailUsers(referenceGateway, groups, _sourceDatabase, classes);
            _classes = classes;

            // Each lookup yields null when the destination has no class with that Guid. Later
            // message and task rows dereference these fields.
            messageClass = classes.Classes.FirstOrDefault(g => g.Key.Guid == FolderTypes.Mail);
            taskClass = classes.Classes.FirstOrDefault(g => g.Key.Guid == FolderTypes.Task);
            noteClass = classes.Classes.FirstOrDefault(g => g.Key.Guid == FolderTypes.Note);
            notificationClass = classes.Classes.FirstOrDefault(g => g.Key.Guid == FolderTypes.Notification);

            // Users and folders must be loaded before any rows are processed, because every new
            // object takes its parent folder from mailUsers.
            mailUsers.Load();

            return CreateAllMessages(SourceGroup, ParPlaces, referenceGateway, groups, classes, mailUsers, raiseMessage, loadSettings);
        }

        /// <summary>
        /// The action caption is formatted into the CreateObjectsMessage resource text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(Properties.Resources.CreateObjectsMessage, _caption);
        }
    }
}
