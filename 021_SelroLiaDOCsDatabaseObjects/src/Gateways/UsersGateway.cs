using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
#if SERVER || REFERENCE_LIB || REFERENCE_CONTEXT
using SelroLia.DOCs.Server.Common;
#endif

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public class UsersGateway : ComplexHierarchyReferenceGateway
    {
        public static int AdministratorsGroupId { get; internal set; }

        public static int EvreTroId { get; internal set; }

        public static string EvreTroName { get; internal set; }

        public UsersGateway(DatabaseGateway database, ClientSessionData session)
            : base(SystemParameterGroups.Users, database, session)
        {
        }

#if REFERENCE_LIB || REFERENCE_CONTEXT || SETUP
        internal static bool InitSystemPropperties(int administratorsGroupId, DatabaseGateway database)
        {
            AdministratorsGroupId = administratorsGroupId;
            if (AdministratorsGroupId >= 1)
            {
                return true;
            }

            if (!TableExistCache.Instance.CheckTableExists<SystemTables>(database, SystemTables.ParameterGroups) || !TableExistCache.Instance.CheckTableExists(database, "Users") || !TableExistCache.Instance.CheckTableExists(database, "UserParameters"))
            {
                return false;
            }
 
            var gateway = new ParameterGroupsGateway(database, null);
            var parameterGroup = gateway.GetParameterGroup(SystemParameterGroups.Users, true, true, true, true) ?? throw new InvalidOperationException("Users");

            using (var reader = SelectQueryBuilder.Create(parameterGroup, database)
                .AddField(SystemFields.ObjectGuid)
                .AddField(SystemFields.Id)
                .AddField(parameterGroup.Parameters.Find(SystemObjects.UserFullName))
                .WithOneOfTerm(SystemFields.ObjectGuid, new[] { SystemObjects.AdiministratorsGroup, SystemObjects.EvreTro })
                .ExecuteReader())
            {
                while (reader.Read())
                {
                    var guid = reader.GetGuid(0);
                    var id = reader.GetInt32(1);
                    if (guid == SystemObjects.AdiministratorsGroup)
                    {
                        AdministratorsGroupId = id;
                    }
                    else if (guid == SystemObjects.EvreTro)
                    {
                        EvreTroId = id;
                        EvreTroName = reader.GetString(2);
                    }
                }
            }

            if (AdministratorsGroupId < 1)
            {
                throw new GroupAdministratorsNotFoundException();
            }

            if (EvreTroId < 1)
            {
                throw new EvreTroNotFoundException();
            }

            return true;
        }
#endif

        public bool IsUserActive(int userID, int activity = 12)
        {
            using (new DatabaseSession(Database, "UsersGateway_IsActive", true))
            {
                var activityDate = DateTime.Now.AddMonths(-activity);
                var queryBuilder = SelectQueryBuilder.Create(MasterGroup, "US", Database);
                queryBuilder.AddField(string.Empty, string.Format("COUNT({0})", queryBuilder.Field<SelroLia.DOCs.DatabaseObjects.Fields.ClientViews>("CV", SelroLia.DOCs.DatabaseObjects.Fields.ClientViews.Visits)), "Active");
                queryBuilder.Where.AddTerm("US", SystemFields.Id, OperationType.Equal, queryBuilder.Escape(userID))
                          .Parent.AddTerm("CV", SelroLia.DOCs.DatabaseObjects.Fields.ClientViews.LastVisit, OperationType.GreaterThanOrEqual, queryBuilder.Escape(activityDate));
                queryBuilder.AddJoin(SelroLia.DOCs.DatabaseObjects.SystemTables.ClientViews, "CV").On
                    .AddTerm("CV", "UserID", OperationType.Equal, "US", SystemFields.Id);
                return queryBuilder.ExecuteScalar<int>() != 0;
            }
        }

        public bool IsNewUser(int userID)
        {
            using (new DatabaseSession(Database, "UsersGateway_IsUserExists", true))
            {
                return SelectQueryBuilder.Create(SystemTables.ClientViews, Database)
                    .AddField(string.Empty, string.Format("COUNT({0})", Database.Naming.GetFieldName(SelroLia.DOCs.DatabaseObjects.Fields.ClientViews.s_ClientViewID)), "NotNewUser")
                    .WithTerm(SelroLia.DOCs.DatabaseObjects.Fields.ClientViews.UserID, OperationType.Equal, userID)
                    .ExecuteScalar<int>() == 0;
            }
        }

        public bool HasAccessRights(int userID)
        {
            using (new DatabaseSession(Database, "UsersGateway_HasAccessRights", true))
            {
                var userGroups = GetUserGroups(userID);
                if (!userGroups.Contains(userID))
                {
                    userGroups.Insert(0, userID);
                }

                var rigthsQuery = SelectQueryBuilder.Create(SystemTables.AccessRightsCache, Database);
                rigthsQuery.Top = 1;
                rigthsQuery.AddField(SelroLia.DOCs.DatabaseObjects.Fields.AccessRightsCache.arc_CommandID);
                rigthsQuery.Where.AddTerm(SelroLia.DOCs.DatabaseObjects.Fields.AccessRightsCache.arc_CommandID, OperationType.Equal, rigthsQuery.Escape((int)AccessCommandId.ObjectDelete));
                rigthsQuery.Where.AddOneOfTerm(SelroLia.DOCs.DatabaseObjects.Fields.AccessRightsCache.arc_UserID, userGroups);

                return rigthsQuery.ExecuteScalar<int>() == 1;
            }
        }

        public int GetUserIdBySid(string sid)
        {
            using (var session = new DatabaseSession(Database))
            {
                var dataGateway = new ParameterGroupsGateway(session.Database, null);
                var parameterGroup = dataGateway.GetParameterGroup(SystemObjects.UserParameters, true, true, true, true);
                if (parameterGroup == null)
                {
                    throw new InvalidOperationException("UserParameters not found");
                }

                var parameter = parameterGroup.Parameters.Find(SystemObjects.UserSidField);

                var queryBuilder = SelectQueryBuilder.Create(parameterGroup, session.Database);
                queryBuilder.AddField(SystemFields.Id);

                queryBuilder.Where.AddTerm(parameter, OperationType.Equal, queryBuilder.Escape(sid, 255));

                return queryBuilder.ExecuteInt();
            }
        }

        public string GetUserNameById(int userId)
        {
            return SelectQueryBuilder.Create(Table("Users"), Database)
                .AddField(Field(SelroLia.DOCs.DatabaseObjects.Fields.Users.FullName))
                .WithTerm(SelroLia.DOCs.DatabaseObjects.Fields.Users.s_ObjectID, OperationType.Equal, userId)
                .ExecuteScalar<string>(true);
        }

        public List<int> GetUserGroups(int userID)
        {
            const string CTE_ID = "hierarchy";

            var result = new List<int> { 0, userID };

            var query = SelectQueryBuilder.Create(Database);
            var cteTableName = query.Table("UserGroups", true);
            query.TableName = cteTableName;
            query.AddField(CteFieldID);
            query.Distinct = true;

            query.RecursiveQuery = new CTEQueryBuilder(cteTableName, query);
            query.RecursiveQuery.AddField(CteFieldID);

            var firstSelect = query.RecursiveQuery.RecursiveUnion.AddSelect(MasterGroup, "u");
            firstSelect.AddJoin(HierarchyGroup, CTE_ID).On.AddTerm("u", SystemFields.Id, OperationType.Equal, CTE_ID, SystemFields.ObjectId);
            firstSelect.AddJoin(MasterGroup, "u2").On.AddTerm("u2", SystemFields.Id, OperationType.Equal, CTE_ID, SystemFields.ParentId)
                                                           .Parent.AddTerm("u2", SystemFields.IsDeleted, OperationType.Equal, 0);
            firstSelect.Where.AddTerm("u", SystemFields.Id, OperationType.Equal, userID)
                             .Parent.AddTerm("u", SystemFields.ObjectType, OperationType.Equal, (int)ClientTypes.User)
                             .Parent.AddTerm("u", SystemFields.IsDeleted, OperationType.Equal, 0);
            firstSelect.AddField(CTE_ID, SystemFields.ParentId);

            var secondSelect = query.RecursiveQuery.RecursiveUnion.AddSelect(MasterGroup, "u");
            secondSelect.AddTemporaryTableJoin(cteTableName, "parent").On.AddTerm("u", SystemFields.Id, OperationType.Equal, "parent", CteFieldID);
            secondSelect.AddJoin(HierarchyGroup, CTE_ID).On.AddTerm("u", SystemFields.Id, OperationType.Equal, CTE_ID, SystemFields.ObjectId);
            secondSelect.Where.AddTerm("u", SystemFields.ObjectType, OperationType.Equal, (int)ClientTypes.User)
                              .Parent.AddTerm("u", SystemFields.IsDeleted, OperationType.Equal, 0);
            secondSelect.AddField(CTE_ID, SystemFields.ParentId);

            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(reader.GetInt32(0));
                }
            }

            result.Sort();

            return result;
        }

        /// <summary>
        /// Позволяет получить список id групп, в которых состоят пользователи, id которых были получены через <paramref name="userIDsQuery"/>.<br/><br/>
        /// В результирующем <see cref="Dictionary{TKey, TValue}"/> id пользователей будут Key, id родителей Value.
        /// </summary>
        /// <param name="userIDsQuery">query для получения id нужных пользователей</param>
        public Dictionary<int, List<int>> GetUserGroups(SelectQueryBuilder userIDsQuery)
        {
            const string CTE_ID = "hierarchy";
            var outputDictionary = new Dictionary<int, List<int>>();

            var query = SelectQueryBuilder.Create(Database);
            var cteTableName = query.Table("UserGroups");
            query.TableName = query.Table(cteTableName);
            query.AddField("UserId");
            query.AddField("GroupId");
            query.Distinct = true;
            query.AddOrder("UserId").AddOrder("GroupId");

            query.RecursiveQuery = new CTEQueryBuilder(cteTableName, query);
            query.RecursiveQuery.AddField("UserId");
            query.RecursiveQuery.AddField("GroupId");

            var firstSelect = query.RecursiveQuery.RecursiveUnion.AddSelect(MasterGroup, "u");
            firstSelect.AddJoin(HierarchyGroup, CTE_ID).On.AddTerm("u", SystemFields.Id, OperationType.Equal, CTE_ID, SystemFields.ObjectId);
            firstSelect.AddJoin(MasterGroup, "u2").On.AddTerm("u2", SystemFields.Id, OperationType.Equal, CTE_ID, SystemFields.ParentId)
                                                                .Parent.AddTerm("u2", SystemFields.IsDeleted, OperationType.Equal, 0);
            firstSelect.Where.AddOneOfTerm("u", SystemFields.Id, userIDsQuery)
                              .Parent.AddTerm("u", SystemFields.ObjectType, OperationType.Equal, (int)ClientTypes.User)
                              .Parent.AddTerm("u", SystemFields.IsDeleted, OperationType.Equal, 0);
            firstSelect.AddField("u", SystemFields.Id);
            firstSelect.AddField(CTE_ID, SystemFields.ParentId);

            var secondSelect = query.RecursiveQuery.RecursiveUnion.AddSelect(MasterGroup, "u");
            secondSelect.AddTemporaryTableJoin(cteTableName, "parent").On.AddTerm("u", SystemFields.Id, OperationType.Equal, "parent", "GroupId");
            secondSelect.AddJoin(HierarchyGroup, CTE_ID).On.AddTerm("u", SystemFields.Id, OperationType.Equal, CTE_ID, SystemFields.ObjectId);
            secondSelect.Where.AddTerm("u", SystemFields.ObjectType, OperationType.Equal, (int)ClientTypes.User)
                              .Parent.AddTerm("u", SystemFields.IsDeleted, OperationType.Equal, 0);
            secondSelect.AddField("parent", "UserId");
            secondSelect.AddField(CTE_ID, SystemFields.ParentId);

            using (Database.CreateSession())
            using (var reader = query.ExecuteReader())
            {
                var prevUserID = -1;
                List<int> parentIDs = null;
                while (reader.Read())
                {
                    var userID = reader.GetInt32(0);
                    var groupID = reader.GetInt32(1);

                    if (userID == -1)
                    {
                        throw new InvalidOperationException();
                    }

                    if (userID != prevUserID && !outputDictionary.TryGetValue(userID, out parentIDs))
                    {
                        parentIDs = new List<int>();
                        outputDictionary[userID] = parentIDs;
                        prevUserID = userID;
                    }

                    parentIDs.Add(groupID);
                }
            }

            return outputDictionary;
        }

        public Dictionary<int, bool> GetIsGroupsInfo(ICollection<int> ids)
        {
            var result = new Dictionary<int, bool>();
            if (ids == null || ids.Count == 0)
            {
                return result;
            }
            var query = SelectQueryBuilder.Create(MasterGroup, "USR", Database);
            query.EncryptionSupported = EncryptionSupported;

            var dataGateway = new ParameterGroupsGateway(this);
            var parameterGroup = dataGateway.GetParameterGroup(SystemObjects.UserParameters, true, true, true, true);

            query.AddJoin(parameterGroup, "UPS", JoinType.LeftOuter).On.AddTerm("UPS", SystemFields.Id, OperationType.Equal, "USR", SystemFields.Id);

            query.AddField("USR", SystemFields.Id);
            query.AddField("UPS", Field("Login"));
            query.Where.AddOneOfTerm("USR", SystemFields.Id, ids);

            using (new DatabaseSession(Database))
            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    var id = reader.GetInt32(0);
                    var isGroup = reader.IsDBNull(1) || string.IsNullOrEmpty(reader.GetString(1)); //  Если у них нет логина, значит это группы
                    result[id] = isGroup;
                }
            }

            return result;
        }

        internal List<Guid> GetDefaultConfigurations(int userId)
        {
            using (new DatabaseSession(Database))
            {
                var defaultConfigId = SelectQueryBuilder
                    .Create(MasterGroup, Database)
                    .AddField(Fields.Users.ClientConfiguration)
                    .WithTerm(SystemFields.Id, OperationType.Equal, userId)
                    .ExecuteScalar<Guid>();

                if (defaultConfigId != Guid.Empty)
                {
                    return new List<Guid>(1) { defaultConfigId };
                }

                var userGroups = GetUserGroups(userId);
                var reader = SelectQueryBuilder
                    .Create(MasterGroup, Database)
                    .AddField(Fields.Users.ClientConfiguration)
                    .WithOneOfTerm(SystemFields.Id, userGroups)
                    .ExecuteReader();
                try
                {
                    var result = new List<Guid>(userGroups.Count);
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                        {
                            result.Add(reader.GetGuid(0));
                        }
                    }
                    return result;
                }
                finally
                {
                    reader?.Dispose();
                }
            }
        }
    }
}
