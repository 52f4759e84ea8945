/*
 * Builds client connections to the server: it issues and refreshes auth tokens, opens a new
 * session or rejoins an existing one, and tears sessions down again. ConnectAsync calls
 * OpenSession, which runs plugin checks, opens or looks up the session, picks a configuration,
 * acquires licenses and checks the contract version. ConnectAsync then fills the ConnectionResult
 * and writes a login entry to the session log. Any failure inside OpenSession is written to the
 * session log as a failed login, and a partly opened session is closed. Close is the matching
 * teardown: it removes the session or only its callback, and it unsubscribes the caller's
 * notification subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server.DatabaseObjects;
using SelroLia.DOCs.Server.EventServer;
using SelroLia.DOCs.Server.Licenses;
using SelroLia.DOCs.Server.Plugins;
using SelroLia.DOCs.Server.Services.App;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Authorization;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.SessionsLog;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Server.Sessions
{
    internal static class ConnectionManager
    {
        /// <summary>
        /// Marks a configuration id that is not yet resolved; LogConnectException also compares the
        /// host id against this -1.
        /// </summary>
        private const int _unknownConfigurationId = -1;

        private static readonly global::NLog.Logger _logger = NLogHelper.Log;

        /// <summary>
        /// SessionManager produces the token synchronously, and the result is wrapped in a
        /// ValueTask. An empty or null access token counts as a refused login and becomes an
        /// AccessDenied fault that carries the version details.
        /// </summary>
        public static ValueTask<AuthTokenData> GenerateTokenAsync(string clientId, ConnectionParameters parameters, ServerCallContext context)
        {
            using (var methodSession = new DatabaseClientMethodSession(context))
            {
                var data = SessionManager.GenerateAuthToken(clientId, parameters, methodSession.Database);
                return string.IsNullOrEmpty(data.AccessToken) 
                    ? throw Fault.Build(FaultType.AccessDenied, GetVersionErrorDetails(parameters, context)) 
                    : new ValueTask<AuthTokenData>(data);
            }
        }

        /// <summary>
        /// Unlike GenerateTokenAsync, this returns whatever SessionManager gives back, with no
        /// check for an empty access token.
        /// </summary>
        public static ValueTask<AuthTokenData> RefreshAuthTokenAsync(string refreshToken, string clientId, ServerCallContext context)
        {
            using (var methodSession = new DatabaseClientMethodSession(context))
                return new ValueTask<AuthTokenData>(SessionManager.RefreshAuthToken(refreshToken, clientId, methodSession.Database));
        }

        /// <summary>
        /// The third tuple element carries removeSessionOnClose, which always equals
        /// openNewConnection because both come from the same empty-SessionId test. The caller
        /// passes it, together with the internal session id, back to Close.
        /// </summary>
        public static async ValueTask<(ConnectionResult connectionResult, ClientSessionData sessionData, bool newConnection, string internalSessionId)> ConnectAsync(
            ConnectionParameters parameters, ServerCallContext context, List<Subscription> subscriptions, ServiceServer server)
        {
            if (parameters == null)
                throw Fault.Build(FaultType.UnsupportedValue, $"{nameof(parameters)} is null");

            var connectionResult = new ConnectionResult
            {
                LdapUrl = context.GetLdapUrl(),
                DomainUserId = context.GetUserId(),
                SessionKeepAlive = SessionSettings.KeepAlive
            };

            ISessionsLogger sessionsLogger = new SessionsLogger();
            var (sessionData, removeSessionOnClose, openNewConnection) = await OpenSession(parameters, context, server, connectionResult, sessionsLogger, subscriptions).ConfigureAwait(false);
            // Reaching this line means OpenSession did not throw, so sessionData is non-null;
            // OpenSession throws for every null case.
            sessionData.OpenSuccessfully = true;
            FillConnectionResult(connectionResult, sessionData);

            // Only brand-new sessions are logged as successful logins; rejoining an existing
            // SessionId writes no log entry.
            if (openNewConnection && parameters.UseSessionLog)
                LogSession(context, sessionData, sessionsLogger);

            // Registers this call's server callback on the session. The id returned here is what
            // Close uses to remove just this callback from a rejoined session.
            var internalSessionId = sessionData.SetApplicationServerCallback(server, context);
            return (connectionResult, sessionData, removeSessionOnClose, internalSessionId);
        }

        private static async ValueTask<(ClientSessionData sessionData, bool removeSessionOnClose, bool openNewConnection)> OpenSession(ConnectionParameters parameters,
            ServerCallContext context, ServiceServer server, ConnectionResult connectionResult, ISessionsLogger sessionsLogger, List<Subscription> subscriptions)
        {
            ClientSessionData sessionData = null;
            var removeSessionOnClose = true;
            // These start as unknown and are replaced by what SessionManager.OpenSession reports,
            // so a failed login can still be logged against the host and user it resolved.
            var connectedHostId = LoginGateway.UnknownHostId;
            var connectedUserId = LoginGateway.UnknownUserId;

            bool openNewConnection;
            try
            {
                // An empty SessionId asks for a new session, which is removed on close; a
                // non-empty one rejoins an existing session, which must outlive this connection.
                removeSessionOnClose = parameters.SessionId == Guid.Empty;
                openNewConnection = removeSessionOnClose;

                // Plugins are consulted only when the server is an AppServer. A refusal appends
                // "Plugin: name, Reason: message" to the version details and denies access.
                if (server is AppServer appServer)
                {
                    var (result, message, pluginName) = await PluginManager.OnOpeningConnection(parameters, appServer).ConfigureAwait(false);
                    if (!result)
                    {
                        var details = GetVersionErrorDetails(parameters, context)
                            .Append($"Plugin: {pluginName}, Reason: {message}")
                            .ToArray();

                        throw Fault.Build(FaultType.AccessDenied, details);
                    }
                }

                using (var methodSession = new DatabaseClientMethodSession(context))
                {
                    if (removeSessionOnClose)
                    {
                        (sessionData, connectedHostId, connectedUserId)
                            = await SessionManager.OpenSession(parameters, context, methodSession.Database, connectedHostId, connectedUserId).ConfigureAwait(false);

                        // A null session skips configuration and license setup and falls through
                        // to the AccessDenied check below.
                        if (sessionData != null)
                        {
                            var clientConfigurationsGateway = new ClientConfigurationsGateway(methodSession.Database, sessionData);

                            var configurationId = _unknownConfigurationId;
                            // With no requested configuration, the user's default is tried first.
                            // If that yields null, or a specific guid was requested, the
                            // configuration is looked up by the given guid.
                            if (parameters.ConfigurationGuid == Guid.Empty)
                                connectionResult.Configuration = clientConfigurationsGateway.GetCurrentUserDefaultConfiguration(out configurationId);

                            if (connectionResult.Configuration == null)
                                connectionResult.Configuration = clientConfigurationsGateway.GetConfiguration(parameters.ConfigurationGuid, out configurationId);

                            // The codes 0 and 1 tell apart a configuration that was not found from
                            // one that exists but is not accessible to this session.
                            if (connectionResult.Configuration == null)
                                throw Fault.Build(FaultType.ConfigurationNotFound, 0);

                            if (!clientConfigurationsGateway.IsConfigurationAccessible(connectionResult.Configuration.Guid))
                                throw Fault.Build(FaultType.ConfigurationNotFound, 1);

                            sessionData.ConfigurationId = configurationId;

                            // System sessions get no product usage and every LicenseId value.
                            // Other sessions acquire the configuration's licenses. An
                            // administrator whose configuration lists none tries SetDeveloper,
                            // then Development. Anyone else gets LicenseIsBusy.
                            if (sessionData.IsSystem)
                            {
                                sessionData.UseTransactions = EventServerConnection.GetUseTransactions();
                                sessionData.Products = new List<IProductUsage>(0);
                                connectionResult.Configuration.Licenses = new List<LicenseId>(AdvancedEnumsExtensions.EnumHelper<LicenseId>.AllValues);
                            }
                            else if (connectionResult.Configuration.Licenses.Count > 0)
                            {
                                sessionData.Products = LicenseManager.Acquire(sessionData.HostId, sessionData.UserId, connectionResult.Configuration.Licenses);
                            }
                            else if (sessionData.Access.IsAdministrator)
                            {
                                var acquired = false;
                                // Each failed attempt is only logged, so the Development license
                                // is tried next; LicenseIsBusy is raised only if both attempts
                                // throw.
                                try { sessionData.Products = LicenseManager.Acquire(sessionData.HostId, sessionData.UserId, LicenseId.SetDeveloper); acquired = true; }
                                catch (Exception exception) { _logger.Error(exception); }

                                if (!acquired)
                                {
                                    try { sessionData.Products = LicenseManager.Acquire(sessionData.HostId, sessionData.UserId, LicenseId.Development); acquired = true; }
                                    catch (Exception exception) { _logger.Error(exception); }
                                }

                                if (!acquired)
                                    throw Fault.Build(FaultType.LicenseIsBusy, "0", LicenseId.NotDefined);
                            }
                            else
                            {
                                throw Fault.Build(FaultType.LicenseIsBusy, "0", LicenseId.NotDefined);
                            }

                            _logger.Debug("New client connected. {SessionId}.", context.SessionId);
                        }
                    }
                    else
                    {
                        // Rejoining reuses the stored session as is: no configuration lookup or
                        // license acquisition happens on this path.
                        sessionData = SessionManager.GetSession(parameters, methodSession.Database, context);
                    }

                    // GetSession returns null for an unknown session id, and OpenSession can
                    // return null for a refused login. Both are reported as access denied, carrying
                    // the version details.
                    if (sessionData == null)
                        throw Fault.Build(FaultType.AccessDenied, GetVersionErrorDetails(parameters, context));

                    // Проверка версии контракта
                    if (parameters.ContractVersion != ApplicationServerService.ContractVersion)
                    {
                        var autoUpdate = false;

                        // Если клиент запущен с версией не ниже версии обновления, то отключить обновление клиента
                        var clientVersion = new Version(parameters.ClientVersion);
                        if ((clientVersion.Major == 17 && clientVersion < new Version("17.5.4.80"))
                            || (clientVersion.Major == 18 && clientVersion < new Version("18.0.1.22")))
                        {
                            autoUpdate = true;
                        }

                        // The server contract version is passed as the version to move to, along
                        // with the usual version details and the auto-update flag.
                        throw Fault.Build(FaultType.VersionError, ApplicationServerService.ContractVersion.ToString(), GetVersionErrorDetails(parameters, context), null, autoUpdate);
                    }
                }
            }
            catch (Exception exception)
            {
                // The failure is logged before cleanup, while sessionData still holds the ids to
                // record.
                LogConnectException(exception, sessionData, parameters, sessionsLogger, connectedHostId, connectedUserId, context);

                // A new session is removed, and a rejoined one is passed a null callback id, so
                // its callback is left in place. The caller's subscriptions are unsubscribed
                // either way.
                if (sessionData != null)
                    Close(sessionData, removeSessionOnClose, null, subscriptions);

                // ServiceDetailException instances, such as the faults built above, reach the
                // client unchanged; any other exception is wrapped as an unknown internal error.
                if (exception is ServiceDetailException)
                    throw;

                throw Fault.Build(InernalError.Unknown, exception);
            }

            return (sessionData, removeSessionOnClose, openNewConnection);
        }

        /// <summary>
        /// Copies the session guid and server-wide settings into the result; the LDAP URL, user id
        /// and keep-alive are already set in ConnectAsync.
        /// </summary>
        private static void FillConnectionResult(ConnectionResult connectionResult, ClientSessionData sessionData)
        {
            connectionResult.SessionId = sessionData.SessionGuid;
            connectionResult.ContractVersion = ApplicationServerService.ContractVersion;
            connectionResult.ServerVersion = ProductVersion.Initialized;
            connectionResult.UpdateVersion = ApplicationServerService.VersionAvailableForUpdate;
            connectionResult.UpdateRequestRequired = ApplicationServerService.Config.AutoUpdate.ShowRequest;
            connectionResult.InstanceName = GetServerInstanceName();
            connectionResult.FullTextSearchEnabled = ApplicationServerService.Config.FullTextSearchingEnabled;
            connectionResult.Server = ServerType.DocsServer;
            connectionResult.EvaluationTicks = LicenseManager.GetEvaluationTicks();
        }

        /// <summary>
        /// A failure here is rethrown as a WriteSessionLog fault. ConnectAsync has no handler for
        /// it, so nothing in this class closes the session that was just opened.
        /// </summary>
        private static void LogSession(ServerCallContext context, ClientSessionData sessionData, ISessionsLogger sessionsLogger)
        {
            try
            {
                var xmlDescription = new SessionEventBaseXMLDescription(sessionData.IpAddress, sessionData.MacAddress);
                sessionsLogger.LogEvent(SessionLogEventType.LoginSuccessful, sessionData, xmlDescription);
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.WriteSessionLog, exception);
            }
        }

        /// <summary>
        /// Gives the machine name alone, or "machine\instance" when a setup instance name exists;
        /// for example, HOST with INST gives HOST\INST.
        /// </summary>
        private static string GetServerInstanceName()
        {
            var serverName = Environment.MachineName;
            var instance = ProductConfiguration.GetSetupInstanceName();

            return string.IsNullOrEmpty(instance) ? serverName : serverName + @"\" + instance;
        }

        /// <summary>
        /// Ids are taken from the session when there is one, otherwise from the ids resolved during
        /// login, and are then looked up from the request parameters when still unknown.
        /// </summary>
        private static void LogConnectException(Exception exception, ClientSessionData sessionData, ConnectionParameters parameters, ISessionsLogger sessionsLogger,
            int connectedHostId, int connectedUserId, ServerCallContext context)
        {
            var clientAddress = context.GetClientAddress();
            var xmlDescription = new SessionEventLoginFailedXMLDescription(exception.Message, clientAddress, parameters);
            Guid sessionId = sessionData?.SessionGuid ?? Guid.Empty;
            var userId = sessionData?.UserId ?? connectedUserId;
            var hostId = sessionData?.HostId ?? connectedHostId;
            var configurationId = sessionData?.ConfigurationId ?? _unknownConfigurationId;

            // When the host id is still -1 and the request names a host, the host's id is fetched,
            // and the host is added if it does not exist.
            if (hostId == _unknownConfigurationId && !string.IsNullOrEmpty(parameters.Host))
            {
                using var methodSession = new DatabaseClientMethodSession(context);
                hostId = new HostsGateway(methodSession.Database, null).GetHostIdAddIfNotExist(parameters.Host);
            }

            // If no session configuration is known, the requested guid is resolved to an id; with
            // an empty guid the id stays -1.
            if (configurationId == _unknownConfigurationId)
            {
                using var methodSession = new DatabaseClientMethodSession(context);
                methodSession.Database.Connection.Open();

                var clientConfigurationsGateway = new ClientConfigurationsGateway(methodSession.Database, null);
                if (parameters.ConfigurationGuid != Guid.Empty)
                    configurationId = clientConfigurationsGateway.GetConfigurationId(parameters.ConfigurationGuid);
            }

            sessionsLogger.LogEvent(SessionLogEventType.LoginFailed, sessionId, userId, hostId, configurationId, xmlDescription);
        }

        /// <summary>
        /// The first three entries are bare values with no label: the update version, the
        /// show-request flag and the server version. The rest are labelled. The user is the SID
        /// under Windows authentication, otherwise the login name.
        /// </summary>
        public static string[] GetVersionErrorDetails(ConnectionParameters parameters, ServerCallContext context)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            return new[] {
                ApplicationServerService.VersionAvailableForUpdate,
                ApplicationServerService.Config.AutoUpdate.ShowRequest.ToString(),
                ProductVersion.Initialized,
                $"Client contract Version: {parameters.ContractVersion}",
                $"Server contract Version: {ApplicationServerService.ContractVersion}",
                "User: " + (parameters.WindowsAuthentication ? parameters.Sid : parameters.Login),
                "HostName: " + parameters.Host,
                "Address: " + context.GetClientAddress()
            };
        }

        /// <summary>
        /// Safe to call with a null session, which only drops subscriptions. A session that is
        /// already disposed returns at once, before the subscription step. The subscriptions list
        /// must not be null.
        /// </summary>
        public static void Close(ClientSessionData sessionData,
            bool removeSessionOnClose, string internalSessionId, List<Subscription> subscriptions)
        {
            if (sessionData != null)
            {
                if (sessionData.IsDisposed)
                    return;

                // Sessions created by this connection are removed entirely; for a rejoined session
                // only this connection's callback is removed, and only when its id is known.
                if (removeSessionOnClose)
                    SessionManager.RemoveSession(sessionData);
                else if (internalSessionId != null)
                    sessionData.RemoveApplicationServerCallback(internalSessionId);
            }

            // The list is cleared after unsubscribing, so a later Close on the same list does not
            // unsubscribe the same entries again.
            if (subscriptions.Count > 0)
            {
                NotificationManager.Unsubscribe(subscriptions.Select(s => new KeyValuePair<WatchKey, WatcherItem>(s.Key, s.Item)));
                subscriptions.Clear();
            }
        }
    }
}
