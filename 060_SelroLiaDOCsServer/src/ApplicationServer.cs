/*
 * Serves one client session over WCF: the instance is created per session and may run several
 * calls at once, and Connect must succeed first, because it opens or rejoins the session state
 * that every other operation reads through SessionData. Connect also picks the client
 * configuration and acquires license seats. Most operations then follow one pattern: they open a
 * DatabaseClientMethodSession with the caller's client view id, the method name and the arguments,
 * and pass the work to a gateway or reader built over that session's database. A FaultException is
 * logged and rethrown unchanged, and any other exception is wrapped by Fault.Build with an error
 * code for that operation. Dispose ends the instance: it removes the session only if this instance
 * opened it, and it drops its notification subscriptions in one batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ServiceModel;
using System.Net;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.Server.Connections;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Server.EventServer;

namespace SelroLia.DOCs.Server
{
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        Namespace = "http://SelroLiaDOCsServer",
        MaxItemsInObjectGraph = 0x7FFFFFFF)]
    internal partial class ApplicationServer : IApplicationServer, ILoggingData, IDisposable, IMailServer, IMailFileServer
    {
        /// <summary>
        /// Notification subscriptions held by this session instance; Dispose turns each one into a
        /// WatchKey/WatcherItem pair for NotificationManager.Unsubscribe and then empties the list.
        /// </summary>
        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        /// <summary>
        /// Session state set by Connect, either newly opened or looked up by the client's
        /// SessionId; it stays null if Connect fails and is reset to null by Dispose.
        /// </summary>
        private ClientSessionData _sessionData;
        /// <summary>
        /// Set in Connect to true only when the client sent an empty SessionId, so this instance
        /// opened the session; Dispose uses it so that a session rejoined by id, which another
        /// connection opened, is not removed from SessionManager.
        /// </summary>
        private bool _removeSessionOnClose;
        private volatile int _nextWatcherId = 1;

        /// <summary>
        /// Concurrent map keyed by read request Guid; a concurrent dictionary fits because
        /// ConcurrencyMode.Multiple lets several calls of the same session instance run at the same
        /// time.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, bool> _cancelledReadRequests = new System.Collections.Concurrent.ConcurrentDictionary<Guid, bool>();

        /// <summary>
        /// Does nothing, because WCF creates one instance per client session and the instance gets
        /// its session state only later, from Connect.
        /// </summary>
        public ApplicationServer()
        {
        }

        /// <summary>
        /// Ends the instance: it removes the session first if needed, then unsubscribes
        /// notifications, and it works even if Connect never succeeded.
        /// </summary>
        public void Dispose()
        {
            // If Connect failed or was never called, _sessionData is null and nothing is removed.
            if (_sessionData != null && _removeSessionOnClose)
            {
                SessionManager.RemoveSession(_sessionData);
            }

            _sessionData = null;

            // Unsubscribes all subscriptions in one call, then clears the list, so a second
            // Dispose finds it empty and does not unsubscribe again.
            if (_subscriptions.Count > 0)
            {
                NotificationManager.Unsubscribe(_subscriptions.Select(s => new KeyValuePair<WatchKey, WatcherItem>(s.Key, s.Item)));
                _subscriptions.Clear();
            }
        }

        /// <summary>
        /// Liveness check: the method always returns true, so for the client, any reply at all
        /// means the session channel still works.
        /// </summary>
        public bool IsAlive()
        {
            return true;
        }

        [Obsolete]
        public void ConnectBySid(string host, int version)
        {
            // Always fails with OperationWithoutImplementation. 15076 is the same value that
            // Connect requires as ContractVersion and returns to the client.
            throw Fault.Build(Common.FaultType.OperationWithoutImplementation, 15076);
        }

        /// <summary>
        /// Соединяет с сервером для работы с данными.
        /// </summary>
        public ConnectionResult Connect(ConnectionParameters parameters)
        {
            // Rejects a null argument before any database session is opened.
            if (parameters == null)
                throw Fault.Build(FaultType.Unknown, "parameters == null");

            ConnectionResult result = new ConnectionResult();

            try
            {
                // Uses client view id 0 because no session exists yet; the database of this method
                // session serves both the session lookup and the configuration queries.
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(0, nameof(Connect), parameters))
                {
                    // The assignment inside the condition does two things: it decides between
                    // opening a new session (empty SessionId) and rejoining an existing one, and
                    // it records that choice for Dispose.
                    if (_removeSessionOnClose = parameters.SessionId == Guid.Empty)
                    {
                        _sessionData = SessionManager.OpenSession(parameters, session.Database);

                        if (_sessionData != null)
                        {
                            ClientConfigurationsGateway configurations = new ClientConfigurationsGateway(session.Database, _sessionData);

                            int configurationId = -1;

                            // Chooses the configuration. With an empty ConfigurationGuid the
                            // user's default is tried first. If there is none, or if a guid was
                            // given, the lookup is by guid. For example, an empty guid and no
                            // default lead to GetConfiguration(Guid.Empty), and if that returns
                            // null the NotFound fault with code 0 follows.
                            if (parameters.ConfigurationGuid == Guid.Empty)
                                result.Configuration = configurations.GetCurrentUserDefaultConfiguration(out configurationId);

                            if (result.Configuration == null)
                                result.Configuration = configurations.GetConfiguration(parameters.ConfigurationGuid, out configurationId);

                            if (result.Configuration == null)
                                throw Fault.Build(FaultType.NotFound, 0);

                            // Code 1 tells an existing but inaccessible configuration apart from
                            // code 0, a missing one.
                            if (!configurations.IsConfigurationAccessible(result.Configuration.Guid))
                                throw Fault.Build(FaultType.NotFound, 1);

                            // Stays -1 unless the gateway call that found the configuration set it
                            // through its out parameter.
                            _sessionData.ConfigurationId = configurationId;

                            // Chooses how seats are acquired. A system session acquires no seats,
                            // gets an empty product list and is shown every LicenseId. A
                            // configuration that lists licenses acquires exactly those. An
                            // administrator with an empty license list gets a fallback. Any other
                            // user is refused.
                            if (_sessionData.IsSystem)
                            {
                                _sessionData.UseTransactions = EventServerConnection.GetUseTransactions();
                                _sessionData.Products = new List<DatabaseObjects.IProductUsage>(0);
                                // Enum.GetValues returns every declared LicenseId, so a system
                                // session sees all licenses whatever the configuration lists.
                                result.Configuration.Licenses = ((LicenseId[])Enum.GetValues(typeof(LicenseId))).Cast<LicenseId>().ToList();
                            }
                            else if (result.Configuration.Licenses.Count > 0)
                            {
                                _sessionData.Products = ConnectionManager.Acquire(_sessionData.HostId, result.Configuration.Licenses);
                            }
                            else if (_sessionData.Access.IsAdministrator)
                            {
                                // Tries DOCsMainOffice first and then DOCsCommon. The exception of
                                // each failed attempt is swallowed, and ok records whether either
                                // one succeeded.
                                bool ok = false;

                                try
                                {
                                    _sessionData.Products = ConnectionManager.Acquire(_sessionData.HostId, new List<LicenseId>(1) { LicenseId.DOCsMainOffice });
                                    ok = true;
                                }
                                catch
                                {
                                    // игнорируем ошибку лицензии
                                }

                                if (!ok)
                                {
                                    try
                                    {
                                        _sessionData.Products = ConnectionManager.Acquire(_sessionData.HostId, new List<LicenseId>(1) { LicenseId.DOCsCommon });
                                        ok = true;
                                    }
                                    catch
                                    {
                                        // игнорируем ошибку лицензии
                                    }
                                }

                                // If both attempts fail, the administrator gets the same no-seats
                                // fault as a non-administrator with no licenses.
                                if (!ok)
                                    throw Fault.Build(FaultType.LicenseKeyHasNoSeatsAvailable, "0", default(LicenseId));
                            }
                            else
                            {
                                throw Fault.Build(FaultType.LicenseKeyHasNoSeatsAvailable, "0", default(LicenseId));
                            }

                            // Logs the WCF session id, not the application session id that is
                            // returned to the client.
                            ApplicationServerService.NLog.Debug($"New client connected. {OperationContext.Current.SessionId}.");
                        }
                    }
                    else
                    {
                        _sessionData = SessionManager.GetSession(parameters, session.Database);
                    }

                    // Reached by both paths: a null from OpenSession on the new-session path or a
                    // null from GetSession on the rejoin path ends in AccessDenied, with version
                    // details for the client.
                    if (_sessionData == null)
                    {
                        throw Fault.Build(FaultType.AccessDenied, GetVersionErrorDetails(parameters));
                    }

                    // The contract version is checked after the session has been opened or found.
                    // For a new session _removeSessionOnClose is already true at this point, so
                    // Dispose still removes it.
                    if (parameters.ContractVersion != 15076)
                    {
                        throw Fault.Build(FaultType.OperationWithoutImplementation, 15076.ToString(), GetVersionErrorDetails(parameters));
                    }
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationConnectWithDatabaseServer, exception);
            }

            // Filled in only after every check has passed. The returned SessionId is what a later
            // Connect can send back to rejoin this session through GetSession instead of opening a
            // new one.
            result.SessionId = _sessionData.Id;
            result.ContractVersion = 15076;
            result.ServerVersion = "15.1.0.500";
            result.UpdateVersion = ApplicationServerService.VersionAvailableForUpdate;
            result.UpdateRequestRequired = ApplicationServerService.Config.AutoUpdate.ShowRequest;
            result.Server = ServerType.DatabaseServer;
            result.EvaluationTicks = ConnectionManager.GetEvalutionTicks();

            return result;
        }

        /// <summary>
        /// Resolves both the local machine name and the given name or address through DNS, then
        /// compares the canonical host names without regard to case.
        /// </summary>
        public bool IsSameHost(string hostNameOrAddress)
        {
            try
            {
                IPHostEntry me = Dns.GetHostEntry(Dns.GetHostName());
                IPHostEntry entry = Dns.GetHostEntry(hostNameOrAddress);

                // Any resolution error is caught below and yields false, so an unknown or
                // unreachable name counts as a different host and does not raise a fault.
                if (me == null || entry == null)
                    return false;

                return string.Compare(me.HostName, entry.HostName, true) == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Возвращает информацию обо всех пользователях подключенных к серверу.
        /// </summary>
        public List<ConnectionInfo> GetConnectedUsers()
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetConnectedUsers)))
                {
                    ClientViewsGateway views = new ClientViewsGateway(session.Database, SessionData);
                    // Groups every session known to SessionManager by client view id, so one entry
                    // per view carries the number of sessions and the union of their licenses.
                    Dictionary<Int32, ConnectionInfo> connections = new Dictionary<Int32, ConnectionInfo>();

                    foreach (ClientSessionData data in SessionManager.GetSessions())
                    {
                        ConnectionInfo info;

                        // A repeated view id increases the count and adds the session's licenses
                        // to a HashSet, so duplicates collapse. For example, two sessions of view
                        // 5 that both hold DOCsCommon give Count 2 and Licenses {DOCsCommon}.
                        if (connections.TryGetValue(data.ClientViewId, out info))
                        {
                            info.Count++;

                            if (data.Products != null)
                                data.Products.ForEach(p => info.Licenses.Add(p.License));
                        }
                        else
                        {
                            // A session without products still gets an empty license set, so
                            // Licenses is never null.
                            connections.Add(data.ClientViewId, info = new ConnectionInfo { Count = 1, Licenses = data.Products == null ? new HashSet<LicenseId>() : new HashSet<LicenseId>(data.Products.Select(p => p.License)) });
                        }
                    }

                    // Loads the views for all grouped ids in one gateway call and attaches each
                    // one by its key id; an entry whose view the gateway does not return keeps a
                    // null ClientView.
                    foreach (ClientView view in views.GetClientViews(connections.Keys, false))
                    {
                        connections[view.Key.Id].ClientView = view;
                    }

                    return connections.Values.ToList();
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationGetConnectedUsersWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Answers from ConnectionManager alone and opens no database session, so it does not read
        /// SessionData.
        /// </summary>
        public List<AvailableProductLicense> GetAvailableProductLicenses()
        {
            try
            {
                return ConnectionManager.GetAvailableProductLicenses();
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationGetAvailableProductLicensesWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Like GetAvailableProductLicenses, it only asks ConnectionManager and wraps any non-fault
        /// error.
        /// </summary>
        public LicenseKeyInfo GetLicenseKeyInfo()
        {
            try
            {
                return ConnectionManager.GetLicenseKeyInfo();
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationGetLicenseKeyInfoWithDatabaseServer, exception);
            }
        }

        public ClientView GetClientView(int id, bool options)
        {
            try
            {
                // A negative id stands for the caller's own client view, so -1 returns the current
                // session's view.
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetClientView)))
                    return new ClientViewsGateway(session.Database, SessionData).GetClientView(id < 0 ? SessionData.ClientViewId : id, options);
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationGetClientConfigurationWithDatabaseServer, exception);
            }
        }

        public bool ChangePassword(int userId, string oldPassword, string newPassword, DateTime? expirationDate)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(ChangePassword), userId, oldPassword, newPassword))
                {
                    // Callers may change only their own password unless they are administrators.
                    if (userId != SessionData.UserId && !SessionData.Access.IsAdministrator)
                        throw Fault.Build(FaultType.AccessDenied);

                    // Loads the user parameter group with its parameters and finds the password,
                    // sid-only and expiration fields in it; a missing password or sid-only field
                    // raises an ApplicationException, which the catch below wraps.
                    var context = new ParameterGroupsGateway(session.Database, SessionData).GetParameterGroup(SystemObjects.UserParameters, true, true);
                    var password = context.Parameters.Find(SystemObjects.PasswordField);
                    var currentUserOnly = context.Parameters.Find(SystemObjects.UserSidOnlyField);
                    var passwordExpirationDate = context.Parameters.Find(SystemObjects.PasswordExpirationDateField);

                    if (password == null || currentUserOnly == null)
                        throw new ApplicationException();

                    // Builds one UPDATE of the user row. It stores the new password escaped to 32
                    // characters, sets the sid-only flag to false and writes the expiration date.
                    UpdateQueryBuilder queryBuilder = UpdateQueryBuilder.Create(context, session.Database);

                    queryBuilder.SetFieldValue(password, queryBuilder.Escape(newPassword, 32));
                    queryBuilder.SetFieldValue(currentUserOnly, queryBuilder.Escape(false));
                    queryBuilder.SetFieldValue(passwordExpirationDate, queryBuilder.Escape(expirationDate, passwordExpirationDate, true));
                    queryBuilder.Where.AddTerm(SystemFields.Id, "=", userId);

                    // Requires the old password to match unless an administrator changes another
                    // user's password; a non-administrator changing someone else was already
                    // refused above.
                    if (userId == SessionData.UserId || !SessionData.Access.IsAdministrator)
                        queryBuilder.Where.AddTerm(password, "=", queryBuilder.Escape(oldPassword, 32));

                    // Returns true only when a row was updated, so a wrong old password matches no
                    // row and gives false rather than a fault.
                    using (new DatabaseSession(session.Database))
                        return queryBuilder.ExecuteNonQuery(false) > 0;
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationChangePasswordWithDatabaseServer, exception);
            }
        }

        public int GetUserBySid(string sid)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetUserBySid), sid))
                {
                    using (DatabaseSession dbsession = new DatabaseSession(session.Database))
                    {
                        // Builds the gateway with null session data, unlike the other operations,
                        // and reads the user parameter group inside its own DatabaseSession.
                        ParameterGroup userGroup = new ParameterGroupsGateway(dbsession.Database, null).GetParameterGroup(SystemObjects.UserParameters, true, true);

                        if (userGroup == null)
                            throw new ApplicationException();

                        ParameterInfo userSid = userGroup.Parameters.Find(SystemObjects.UserSidField);

                        if (userSid == null)
                            throw new ApplicationException();

                        // Selects the Id of the user row whose sid field equals the given sid,
                        // escaped to 255 characters, and returns it as an int.
                        SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(userGroup, dbsession.Database);

                        queryBuilder.AddField(SystemFields.Id);
                        queryBuilder.Where.AddTerm(userSid, "=", queryBuilder.Escape(sid, 255));

                        return queryBuilder.ExecuteInt();
                    }
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationGetUserByCurrentSidWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Возвращает информацию представлениях о рабочего пространства.
        /// </summary>
        /// <param name="skip">Список идентификаторов представлений, которые не следует загружать.</param>
        public List<ClientView> GetClientViews(Int32[] skip)
        {
            try
            {
                // Ids listed in skip are left out of the result.
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetClientViews), skip))
                    return new ClientViewsGateway(session.Database, SessionData).GetClientViews(skip, true);
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationGetClientConfigurationsWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Изменяет категории информационной базы.
        /// </summary>
        /// <param name="clientView">Представление рабочего пространства.</param>
        public void UpdateCurrentUserOptions(ClientView clientView)
        {
            try
            {
                // Passes the whole view to the gateway, which applies the current user's options
                // from it; nothing is returned.
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(UpdateCurrentUserOptions), clientView))
                    new ClientViewsGateway(session.Database, SessionData).UpdateCurrentUserOptions(clientView);
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationUpdateInformationDataBaseSectionsWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Возвращает структуру справочника.
        /// </summary>
        public List<ReferenceCatalogFolder> GetReferenceCatalog()
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetReferenceCatalog)))
                {
                    // Loads the reference catalog folder tree through the gateway.
                    return new ReferenceCatalogGateway(session.Database, SessionData).GetReferenceCatalog(true, true);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationGetReferenceCatalogWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Сохраняет группу справочника.
        /// </summary>
        public GuidKey SaveReferenceCatalogFolder(ReferenceCatalogFolder folder)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SaveReferenceCatalogFolder), folder))
                {
                    // Returns the key of the saved folder from the gateway.
                    return new ReferenceCatalogGateway(session.Database, SessionData).SaveFolder(folder);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationSaveReferenceCatalogFolderWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Удаляет группу справочника.
        /// </summary>
        public bool DeleteReferenceCatalogFolder(GuidKey key)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(DeleteReferenceCatalogFolder), key))
                {
                    // Returns the gateway's result; the catch clauses below turn failures into
                    // faults.
                    return new ReferenceCatalogGateway(session.Database, SessionData).DeleteFolder(key);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationDeleteReferenceCatalogFolderWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Перемещает группу справочника в новую родительскую группу.
        /// </summary>
        /// <param name="folderId">Идентификатор перемещаемой группы.</param>
        /// <param name="newParentFolderId">Идентификатор новой родительской группы.</param>
        public void MoveReferenceCatalogFolder(Int32 folderId, Int32 newParentFolderId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(MoveReferenceCatalogFolder), folderId, newParentFolderId))
                {
                    // Moves folderId under newParentFolderId.
                    new ReferenceCatalogGateway(session.Database, SessionData).MoveFolder(folderId, newParentFolderId);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationMoveReferenceCatalogFolderWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Перемещает ссылочные объекты в группу справочника.
        /// </summary>
        /// <param name="groupId">Идентификатор группы справочника.</param>
        /// <param name="folderId">Идентификатор ссылочного объекта.</param>
        public void MoveReferenceCatalogItem(Int32 groupId, Int32 folderId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(MoveReferenceCatalogItem), groupId, folderId))
                {
                    // The arguments are passed in the same order to the gateway method of the same
                    // name.
                    new ReferenceCatalogGateway(session.Database, SessionData).MoveReferenceCatalogItem(groupId, folderId);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationMoveReferenceCatalogItemWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Возвращает все классы объектов по корневой группе справочника.
        /// </summary>
        /// <param name="groupId">Идентификатор группы.</param>
        public ReferenceClassesInfo GetReferenceClasses(int groupId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetReferenceClasses), groupId))
                {
                    // Returns the classes that belong to the given root catalog group.
                    return new ClassesGateway(session.Database, SessionData).GetReferenceClasses(groupId, false);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationGetReferenceClassesWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Сохраняет объект класса.
        /// </summary>
        public GuidKey SaveClassObject(ClassObject classObject, ClassObjectChanges changes)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SaveClassObject), classObject, changes))
                {
                    // Saves outside any import, so a null ImportContext is passed; the cast
                    // selects the overload that takes an ImportContext.
                    return new ClassesGateway(session.Database, SessionData).SaveClassObject(classObject, changes, (ImportContext)null);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationSaveClassObjectWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Удаляет объект класса.
        /// </summary>
        public bool DeleteClassObject(GuidKey key)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(DeleteClassObject), key))
                {
                    ClassesGateway classes = new ClassesGateway(session.Database, SessionData);

                    // If CheckObjectExistence reports true for the key, a NotEmptyClassObject
                    // fault is raised and nothing is deleted.
                    if (classes.CheckObjectExistence(key))
                        throw Fault.Build(FaultType.NotEmptyClassObject);

                    return classes.DeleteClassObject(key);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationDeleteClassObjectWithDatabaseServer, exception);
            }
        }

        public ParameterGroup GetParameterGroup(Guid guid, bool parameters)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetParameterGroup), guid, parameters))
                {
                    // The parameters flag chooses whether the group is returned with its parameter
                    // list.
                    return new ParameterGroupsGateway(session.Database, SessionData).GetParameterGroup(guid, parameters, true);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationGetParameterGroupWithDatabaseServer, exception);
            }
        }

        public ParameterGroup GetParameterGroupByParameter(int parameterId, bool parameters)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetParameterGroupByParameter), parameterId, parameters))
                {
                    // Takes two steps: it finds the parameter by id, returning null if there is
                    // none, then loads the group named by the parameter's GroupId through a groups
                    // gateway built from the parameters gateway.
                    ParametersGateway parameterGateway = new ParametersGateway(session.Database, SessionData);
                    ParameterInfo parameter = parameterGateway.GetParameter(parameterId);

                    if (parameter == null)
                        return null;

                    return new ParameterGroupsGateway(parameterGateway).GetParameterGroup(parameter.GroupId, parameters, true);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationGetParameterGroupByParameterWithDatabaseServer, exception);
            }
        }

        public ParameterGroupCollection GetReferenceDescription(GuidKey rootGroupKey, bool parameters)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetReferenceDescription), rootGroupKey, parameters))
                {
                    // Returns the group tree below rootGroupKey, including slave links of kind
                    // WithChangingAttributes.
                    return new ParameterGroupsGateway(session.Database, SessionData)
                        .GetParameterGroupTree(rootGroupKey, ParameterGroupsGateway.IncludeSlaveLinks.WithChangingAttributes, parameters);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationGetReferenceDescriptionWithDatabaseServer, exception);
            }
        }

        /// <summary>
        /// Поиск объектов.
        /// </summary>
        /// <param name="masterGroupId">Идентификатор главной группы родителя.</param>
        /// <param name="settings">Параметры поиска.</param>
        public Int32 GetObjects(System.Guid requestGuid, Int32 masterGroupId, ObjectLoadSettings settings)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetObjects), masterGroupId, settings))
                {
                    // Builds a ListReader over the master group and the load settings, then lets
                    // ReadObjects run it under requestGuid, which identifies this read request;
                    // the int result of ReadObjects is returned to the client.
                    ListReader reader = new ListReader(masterGroupId, settings, session.Database, SessionData);
                    return ReadObjects(requestGuid, reader);
                }
            }
            catch (FaultException exception)
            {
                Fault.LogError(exception);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.OperationSearchObjectsWithDatabaseServer, exception);
            }
        }
    }
}
