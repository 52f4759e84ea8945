/*
 * Stores client view records, each tying a user to a host (host 0 for a shared workspace), a
 * client SID and a web configuration GUID. GetClientViewId looks up a matching row and, if there
 * is none, calls AddClientView. AddClientView inserts a row through an insert-select over the
 * users parameter group, joined to the hosts table for non-shared views, and then force-refreshes
 * the access-rights cache for the user and its groups. Reads are built by GetSelectQuery, and
 * CreateClientView reads those columns back by position, so the two must change together.
 * Working-folder reads and writes use the inherited ClientViewId rather than a passed id.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.DatabaseObjects;
    using SelroLia.DOCs.DatabaseObjects.Gateways;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;

    public class ClientViewsGateway : Gateway
    {
        private const string _sharedWorkspaceHostName = "*";

        /// <summary>
        /// These aliases are shared by the query builders below. Every field reference must use the
        /// same alias string that was given to Create or AddJoin for that table.
        /// </summary>
        private const string _usersAlias = "u";
        private const string _hostsAlias = "h";
        private const string _clientViewsAlias = "cv";

        /// <summary>
        /// Passed to Escape as the length limit when UpdateCurrentUserOptions writes WorkingFolder.
        /// </summary>
        internal const int MaxWorkingFolderLength = 1000;

        public ClientViewsGateway(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        { }
        
        /// <summary> Получение идентификатора представления клиентской сессии (рабочей сессии) </summary>
        public int GetClientViewId(int userId, int hostId, string sid, bool allowEmptySid, Guid webConfigurationGuid, bool sharedWorkspace)
        {
            using (new DatabaseSession(Database))
            {
                // проверка наличия представления
                SelectQueryBuilder selectQuery = SelectQueryBuilder.Create<SystemTables>(SystemTables.ClientViews, Database);
                selectQuery.AddField(Fields.ClientViews.s_ClientViewID);
                selectQuery.Where.AddTerm(Fields.ClientViews.UserID, "=", userId);
                // AddClientView stores shared-workspace views with HostID 0, so the caller's host
                // is ignored for them and one row serves every host.
                selectQuery.Where.AddTerm(Fields.ClientViews.HostID, "=", sharedWorkspace ? 0 : hostId);
                selectQuery.Where.AddTerm(Fields.ClientViews.WebConfigurationGuid, "=", selectQuery.Escape(webConfigurationGuid));
                if (allowEmptySid)
                {
                    // Both an empty SID and the given SID qualify here, so a view stored with an
                    // empty SID, as shared views are, is found for any client.
                    selectQuery.Where.AddOneOfTerm(Fields.ClientViews.ClientSID, new[] { string.Empty, sid });

                    // Добавим сортировку для того, чтобы пустая строка всегда была первой
                    selectQuery.AddOrder(Fields.ClientViews.ClientSID);
                }
                else
                {
                    selectQuery.Where.AddTerm(Fields.ClientViews.ClientSID, "=", selectQuery.Escape(sid));
                }

                if (allowEmptySid)
                {
                    // Если минимум одна запись найдена - оборвем процедуру
                    using (DbDataReader reader = selectQuery.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Returns after the first row only. With the ordering above, an
                            // empty-SID row wins over a row with the exact SID. With no rows the
                            // loop ends and a new view is created.
                            return reader.GetInt32(0);
                        }
                    }
                }
                else
                {
                    // A result of zero or less counts as not found and leads to creating a view.
                    int id = selectQuery.ExecuteInt();
                    if (id > 0)
                        return id;
                }

                // представления в системе нет - нужно создать новое
                return AddClientView(userId, hostId, sid, webConfigurationGuid, sharedWorkspace);
            }
        }

        /// <summary> Создание нового представления </summary>
        public int AddClientView(int userId, int hostId, string sid, Guid webConfigurationGuid, bool sharedWorkspace)
        {
            ParameterGroupsGateway pgGateway = new ParameterGroupsGateway(this);
            ParameterGroup usersParameterGroup = pgGateway.GetParameterGroup(SystemParameterGroups.Users, true);

            // The select side reads from the users parameter group, aliased u. It is limited to
            // the row whose Id is userId and to one row, so an unknown user yields no source row
            // and nothing is inserted.
            InsertSelectQueryBuilder insertQuery = InsertSelectQueryBuilder.Create(Table<SystemTables>(SystemTables.ClientViews), Table(usersParameterGroup, _usersAlias), Database);
            // Makes the ExecuteInt call below return the identity of the inserted row.
            insertQuery.ReturnIdentity = true;
            insertQuery.Select.Top = 1;
            insertQuery.SetFieldValue(Fields.ClientViews.UserID, Field<SystemFields>(_usersAlias, SystemFields.Id));
            insertQuery.SetFieldValue(Fields.ClientViews.WebConfigurationGuid, insertQuery.Escape(webConfigurationGuid));
            insertQuery.SetFieldValue(Fields.ClientViews.s_Guid, insertQuery.Escape(Guid.NewGuid()));
            insertQuery.SetFieldValue(Fields.ClientViews.Visits, insertQuery.Escape(1));
            insertQuery.SetFieldValue(Fields.ClientViews.LastVisit, insertQuery.Escape(DateTime.UtcNow));
            if (sharedWorkspace)
            {
                // A shared view is named after the user with a " (*)" suffix, for example "A. User
                // (*)". It keeps HostID 0 and an empty SID so GetClientViewId can find it from any
                // host.
                insertQuery.SetFieldValue(Fields.ClientViews.s_Name, SysFunc.Concat(Field<Fields.Users>(_usersAlias, Fields.Users.FullName), insertQuery.Escape(" (*)")));
                insertQuery.SetFieldValue(Fields.ClientViews.HostID, insertQuery.Escape(0));
                insertQuery.SetFieldValue(Fields.ClientViews.ClientSID, insertQuery.Escape(string.Empty));
            }
            else
            {
                // For a host named "PC01" the name becomes "A. User (PC01)". HostID is copied from
                // the joined hosts row.
                insertQuery.SetFieldValue(Fields.ClientViews.s_Name, SysFunc.Concat(Field<Fields.Users>(_usersAlias, Fields.Users.FullName), insertQuery.Escape(" ("), Field<Fields.Hosts>(_hostsAlias, Fields.Hosts.HostName), insertQuery.Escape(")")));
                insertQuery.SetFieldValue(Fields.ClientViews.HostID, Field<Fields.Hosts>(_hostsAlias, Fields.Hosts.HostID));
                insertQuery.SetFieldValue(Fields.ClientViews.ClientSID, insertQuery.Escape(sid));
                // The inner join on hostId means no row is inserted when that host does not exist.
                insertQuery.Select.AddJoin<SystemTables>(SystemTables.Hosts, _hostsAlias, JoinType.Inner).On.AddTerm(_hostsAlias, Fields.Hosts.HostID, "=", hostId);
            }
            insertQuery.Select.Where.AddTerm(_usersAlias, SystemFields.Id, "=", userId);

            int clientViewId = 0;

            using (new DatabaseSession(Database))
            {
                clientViewId = insertQuery.ExecuteInt();
            }
            // Runs after the insert's session has closed. forcedUpdate makes the user and all its
            // groups refresh their read-rights cache for the new view.
            RebuildUserAccessRightsCacheIfNeeds(userId, forcedUpdate: true);

            return clientViewId;
        }

        /// <summary> Получение информации о представлениях </summary>
        public List<ClientView> GetClientViews(IEnumerable<int> ids, bool skip)
        {
            List<ClientView> clientViews = new List<ClientView>();

            using (new DatabaseSession(Database))
            {
                // WorkingFolder is not selected for the list. Only the current view gets it,
                // through a separate query below.
                SelectQueryBuilder selectQuery = GetSelectQuery(options: false);

                // фильтр по идентификаторам
                if (ids != null && ids.FirstOrDefault() != 0)
                {
                    // The filter is not applied when ids is null, empty or starts with 0, so every
                    // view is returned. Otherwise skip inverts the match: ids {5, 7} with skip
                    // true returns every view except 5 and 7.
                    selectQuery.Where.AddOneOfTerm(_clientViewsAlias, Fields.ClientViews.s_ClientViewID, ids).Not = skip;
                }

                // чтение информации о представлениях
                using (DbDataReader reader = selectQuery.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        clientViews.Add(CreateClientView(reader, options: false));
                    }
                }

                // если нужно прочитать пользовательские настройки для текущего представления
                ClientView currentClientView = clientViews.FirstOrDefault(c => c.Key.Id == ClientViewId);
                if (currentClientView != null)
                {
                    // Runs while the session is still open. It filters on the inherited
                    // ClientViewId, the same id the view was matched on.
                    selectQuery = GetWorkingFolderQuery();
                    currentClientView.WorkingFolder = selectQuery.ExecuteScalar<string>();
                }
            }

            return clientViews;
        }

        /// <summary>
        /// Returns null when no view has this id. When options is set, WorkingFolder is read as
        /// well.
        /// </summary>
        public ClientView GetClientView(int clientViewId, bool options)
        {
            ClientView clientView = null;

            using (new DatabaseSession(Database))
            {
                SelectQueryBuilder selectQuery = GetSelectQuery(options);
                selectQuery.Where.AddTerm(_clientViewsAlias, Fields.ClientViews.s_ClientViewID, "=", clientViewId);

                // чтение информации о  представлении
                using (DbDataReader reader = selectQuery.ExecuteReader())
                {
                    if (reader.Read())
                        clientView = CreateClientView(reader, options);
                }
            }

            return clientView;
        }

        /// <summary>
        /// The row is chosen by the inherited ClientViewId, not by any id on clientView. Only the
        /// WorkingFolder of clientView is used, and it is escaped with MaxWorkingFolderLength.
        /// </summary>
        public void UpdateCurrentUserOptions(ClientView clientView)
        {
            using (new DatabaseSession(Database))
            {
                UpdateQueryBuilder queryBuilder = UpdateQueryBuilder.Create<SystemTables>(SystemTables.ClientViews, Database);
                queryBuilder.SetFieldValue(Fields.ClientViews.WorkingFolder, queryBuilder.Escape(clientView.WorkingFolder, MaxWorkingFolderLength));
                queryBuilder.Where.AddTerm(Fields.ClientViews.s_ClientViewID, "=", ClientViewId);

                // выполнение запроса
                queryBuilder.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Throws ArgumentNullException before touching the database when clientView is null.
        /// </summary>
        public void UpdateCurrentUserVisits(ClientView clientView, int clientViewId)
        {
            ThrowIfClientViewIsNull(clientView, clientViewId);

            using (new DatabaseSession(Database))
            {
                UpdateQueryBuilder queryBuilder = UpdateQueryBuilder.Create<SystemTables>(SystemTables.ClientViews, Database);
                queryBuilder.QueryName = "Update the date and time of the last visit";
                // A visit is counted only while LastVisit is still DateTime.MinValue. Setting
                // LastVisit here means a second call with the same object does not count again:
                // Visits 3 becomes 4 once and stays 4.
                if (clientView.LastVisit == DateTime.MinValue)
                {
                    clientView.Visits++;
                    clientView.LastVisit = DateTime.Now;

                    queryBuilder.SetFieldValue(Fields.ClientViews.Visits, queryBuilder.Escape(clientView.Visits));
                    queryBuilder.SetFieldValue(Fields.ClientViews.LastVisit, queryBuilder.Escape(clientView.LastVisit));
                }

                queryBuilder.Where.AddTerm(Fields.ClientViews.s_ClientViewID, "=", queryBuilder.Escape(clientViewId));

                // выполнение запроса
                queryBuilder.ExecuteNonQuery();

                // Without forcedUpdate, the cache is rebuilt only for an inactive or new user.
                RebuildUserAccessRightsCacheIfNeeds(clientView.UserId);
            }
        }

        private static void ThrowIfClientViewIsNull(ClientView clientView, int clientViewId)
        {
            if (clientView == null)
            {
                string message;
                // On Windows the message also carries the current process identity's name and SID.
                // Other platforms get only the id.
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
                    {
                        message = $"clientViewId: {clientViewId}; User name: {identity.Name} Sid: {identity.User.Value}";
                    }
                }
                else
                {                
                    message = $"clientViewId: {clientViewId}";
                }
                throw new ArgumentNullException(nameof(clientView), message);
            }
        }

        private void RebuildUserAccessRightsCacheIfNeeds(int userId, bool forcedUpdate = false)
        {
            UsersGateway usersGateway = new UsersGateway(Database, Session);
            // Any of forcedUpdate, an inactive user or a new user triggers the rebuild.
            if (forcedUpdate || !usersGateway.IsUserActive(userId) || usersGateway.IsNewUser(userId))
            {
                var userGroups = usersGateway.GetUserGroups(userId);
                if (!userGroups.Contains(userId))
                {
                    // The user itself is put first so it is refreshed along with its groups. For
                    // example, user 10 with groups [3, 5] gives [10, 3, 5], and Distinct drops any
                    // repeats.
                    userGroups.Insert(0, userId);
                }

                userGroups.Distinct().ForEach(id =>
                {
                    // Groups are always refreshed (forced). The user is forced only on a forced
                    // update; otherwise the refresh interval applies.
                    AccessRightsCacheGateway.RefreshUserOrGroup(Database, AccessCommandId.ObjectRead, id,
                        isGroup: id != userId, forcedUpdate: (id != userId) || forcedUpdate);
                });
            }
        }

        private SelectQueryBuilder GetSelectQuery(bool options)
        {
            SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(SystemTables.ClientViews, _clientViewsAlias, Database);
            // The left outer join keeps views with no matching hosts row, with null host columns.
            // Shared views with HostID 0 are an example when no host has that id.
            selectQuery.AddJoin(SystemTables.Hosts, _hostsAlias, JoinType.LeftOuter).On.AddTerm(_hostsAlias, Fields.Hosts.HostID, "=", _clientViewsAlias, Fields.ClientViews.HostID);

            ParameterGroupsGateway pGGateway = new ParameterGroupsGateway(this);
            // Both lookups throw InvalidOperationException when the users group or its full-name
            // parameter is missing, because the query cannot be built without them.
            ParameterGroup userParameterGroup = pGGateway.GetParameterGroup(SystemParameterGroups.Users, parameters: true) ?? throw new InvalidOperationException();
            ParameterInfo fullNameParameter = userParameterGroup.Parameters.Find(SystemObjects.UserFullName) ?? throw new InvalidOperationException();

            // The inner join drops views whose user has no row in the users parameter group.
            selectQuery.AddJoin(userParameterGroup, _usersAlias, JoinType.Inner).On.AddTerm(_usersAlias, SystemFields.Id, "=", _clientViewsAlias, Fields.ClientViews.UserID);

            // CreateClientView reads these fields by index in this order: id, user, host name,
            // host id, visits, name, user full name, and then WorkingFolder when options is set.
            selectQuery.AddField(_clientViewsAlias, Fields.ClientViews.s_ClientViewID);
            selectQuery.AddField(_clientViewsAlias, Fields.ClientViews.UserID);
            selectQuery.AddField(_hostsAlias, Fields.Hosts.HostName);
            selectQuery.AddField(_hostsAlias, Fields.Hosts.HostID);
            selectQuery.AddField(_clientViewsAlias, Fields.ClientViews.Visits);
            selectQuery.AddField(_clientViewsAlias, Fields.ClientViews.s_Name);
            selectQuery.AddField(_usersAlias, fullNameParameter);

            if (options)
                selectQuery.AddField(_clientViewsAlias, Fields.ClientViews.WorkingFolder);

            return selectQuery;
        }

        private ClientView CreateClientView(DbDataReader reader, bool options)
        {
            int i = 0;
            int clientViewId = reader.GetInt32(i++);
            int userId = reader.GetInt32(i++);
            // Each nullable column advances i inside the IsDBNull test and then reads i - 1. A
            // null host name stays null here, and a null host id becomes 0.
            string hostName = reader.IsDBNull(i++) ? null : reader.GetString(i - 1);
            int hostId = reader.IsDBNull(i++) ? 0 : reader.GetInt32(i - 1);
            int visits = reader.GetInt32(i++);

            // An empty or missing host name, as for shared views, is shown as "*".
            if (string.IsNullOrEmpty(hostName))
                hostName = "*";
            
            ClientView clientView = new ClientView(clientViewId, userId, hostName, hostId, visits)
            {
                Name = reader.IsDBNull(i++) ? null : reader.GetString(i - 1),
                UserName = reader.GetString(i++),
            };
            if (options)
                clientView.WorkingFolder = reader.IsDBNull(i++) ? null : reader.GetString(i - 1);

            // Если пользователь подключен из-под своего собственного представления, то узнаем, является ли он администратором
            if (Session != null && clientView.UserId == UserId && Session.Access?.IsAdministrator == true)
                clientView.IsAdminstrator = true;

            return clientView;
        }

        /// <summary> Получение рабочей папки текущего представления </summary>
        public string GetWorkingFolder()
        {
            using (new DatabaseSession(Database))
            {
                return GetWorkingFolderQuery().ExecuteScalar<string>();
            }
        }

        private SelectQueryBuilder GetWorkingFolderQuery()
        {
            return SelectQueryBuilder.Create(SystemTables.ClientViews, Database)
                .AddField(Fields.ClientViews.WorkingFolder)
                .WithTerm(Fields.ClientViews.s_ClientViewID, "=", ClientViewId);
        }
    }
}
