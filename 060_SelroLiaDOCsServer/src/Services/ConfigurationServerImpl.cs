/*
 * Lists the client or web configurations available to a connecting user. Both public calls share
 * one core routine. That routine rejects a wrong contract version before opening any database
 * session, then looks up the user. A failed lookup is recorded as a LoginFailed session event
 * before a WrongLogin fault is raised. On success the list comes from ClientConfigurationsGateway,
 * and the result is wrapped in an already-completed ValueTask.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.SessionsLog;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Sessions;

namespace SelroLia.DOCs.Server.Services
{
    internal sealed class ConfigurationServerImpl : ConfigurationServer
    {
        /// <summary>
        /// The message key recorded in the login-failure event.
        /// </summary>
        private const string _accessDeniedKey = "AccessDenied";

        /// <summary>
        /// Placeholder ids recorded in the failure event, because no user or configuration has been
        /// identified yet.
        /// </summary>
        private const int _unknownUserId = -1;
        private const int _unknownConfigurationId = -1;

        /// <inheritdoc />
        public override ServiceDetailException OnError(Exception e, string methodName)
        {
            return Fault.Build(methodName, e);
        }

        /// <inheritdoc />
        public override void LogError(Exception exception)
        {
            Fault.LogError(exception);
        }

        private static ValueTask<List<KeyValuePair<Guid, string>>> GetConfigurationsCore(ConnectionParameters parameters, ConfigurationType configurationType, ServerCallContext context)
        {
            // A null parameter set fails the same version check as a wrong ContractVersion.
            if (parameters == null || parameters.ContractVersion != 180003000)
            {
                throw Fault.Build(FaultType.VersionError, 180003000.ToString(), ConnectionManager.GetVersionErrorDetails(parameters, context));
            }

            using (var methodSession = new DatabaseClientMethodSession(context))
            using (var session = new DatabaseSession(methodSession.Database))
            {
                var sessionData = SessionManager.GetUserInfo(parameters, methodSession.Database, context);

                if (sessionData == null)
                {
                    // The failure is logged inside the open DatabaseSession so the host lookup can
                    // use its database.
                    LogConnectException(_accessDeniedKey, session, parameters, context);

                    throw Fault.Build(FaultType.WrongLogin, ConnectionManager.GetVersionErrorDetails(parameters, context), (Exception)null);
                }

                return new ValueTask<List<KeyValuePair<Guid, string>>>(new ClientConfigurationsGateway(methodSession.Database, sessionData).GetAvailableConfigurations(configurationType));
            }
        }

        /// <summary>
        /// Creates a host record for the caller's host if none exists, then logs the event with an
        /// empty Guid and the unknown ids.
        /// </summary>
        private static void LogConnectException(string message, DatabaseSession session, ConnectionParameters connectionParameters, ServerCallContext context)
        {
            var xmlMessage = new SessionEventLoginFailedXMLDescription(message, context.GetClientAddress(), connectionParameters);
            var hostId = new HostsGateway(session.Database, null).GetHostIdAddIfNotExist(connectionParameters.Host);
            var logger = new SessionsLogger();
            logger.LogEvent(Data.Logging.SessionsLog.SessionLogEventType.LoginFailed, Guid.Empty, _unknownUserId, hostId, _unknownConfigurationId, xmlMessage);
        }

        public override ValueTask<List<KeyValuePair<Guid, string>>> GetConfigurations(ConnectionParameters parameters, ServerCallContext context)
        {
            return GetConfigurationsCore(parameters, ConfigurationType.ClientConfiguration, context);
        }

        public override ValueTask<List<KeyValuePair<Guid, string>>> GetWebConfigurations(ConnectionParameters parameters, ServerCallContext context)
        {
            return GetConfigurationsCore(parameters, ConfigurationType.WebConfiguration, context);
        }
    }
}
