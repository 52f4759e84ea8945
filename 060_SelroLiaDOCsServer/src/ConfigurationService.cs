/*
 * Lists the configurations a client or web caller may choose from. It first checks the contract
 * version, then resolves the caller from its connection parameters, then asks the gateway for the
 * available entries. Both public entry points share one private method and differ only in the
 * ConfigurationType they pass.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerConfig;

using NLog;

namespace SelroLia.DOCs.Server
{
    [ServiceBehavior(
        Namespace = "http://SelroLiaDOCsServer",
        InstanceContextMode = InstanceContextMode.PerCall,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class ConfigurationService : IConfigurationService
    {
        #region Члены IConfigurationService

        public List<KeyValuePair<Guid, string>> GetConfigurations(ConnectionParameters parameters)
        {
            return this.GetConfigurations(parameters, ConfigurationType.Client);
        }

        public List<KeyValuePair<Guid, string>> GetWebConfigurations(ConnectionParameters parameters)
        {
            return this.GetConfigurations(parameters, ConfigurationType.Web);
        }

        private List<KeyValuePair<Guid, string>> GetConfigurations(ConnectionParameters parameters, ConfigurationType configurationType)
        {
            try
            {
                // The version check runs before any database session opens. Null parameters, or
                // any ContractVersion other than 15076, fail with ConfigurationIsNotEqual, whose
                // details carry the expected number and the caller's version details.
                if (parameters == null ||
                    parameters.ContractVersion != 15076)
                {
                    throw Fault.Build(FaultType.ConfigurationIsNotEqual, new[] { 15076.ToString(), ApplicationServer.GetVersionErrorDetails(parameters) });
                }

                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(0, "GetConfigurations", parameters))
                using (new DatabaseSession(session.Database))
                {
                    ClientSessionData sessionData = SessionManager.GetUserInfo(parameters, session.Database);

                    // A caller that cannot be resolved gets UserNotFoundByTokenId rather than an
                    // empty list.
                    if (sessionData == null)
                    {
                        throw Fault.Build(FaultType.UserNotFoundByTokenId, ApplicationServer.GetVersionErrorDetails(parameters));
                    }

                    ClientConfigurationsGateway gateway = new ClientConfigurationsGateway(session.Database, sessionData);
                    return gateway.GetAvailableConfigurations(configurationType);
                }
            }
            catch (System.ServiceModel.FaultException faultException)
            {
                // Faults raised above are logged and rethrown unchanged; any other exception is
                // wrapped with this service's error code.
                Fault.LogError(faultException);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.ConfigurationService_GetConfigurations, exception);
            }
        }
        #endregion
    }
}
