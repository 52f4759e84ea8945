/*
 * Checks whether a TCP port is taken, either by any listening socket on this machine or by a
 * running server instance registered under a given product and instance name. PortBusy scans the
 * machine's TCP connection table. PortBusyItself reads the registered server keys and builds a
 * ServerConfigurationInfo for each between BeginRefresh and EndRefresh. It then drops stopped or
 * paused services and looks for one whose port, product and instance all match. Every step is
 * logged through SetupLogger.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.InstanceFinder;

namespace SelroLia.DOCs.ServerSetup
{
    internal static class ApplicationPorts
    {
        public static bool PortBusy(int port)
        {
            SetupLogger.NLog.Info($"ApplicationPorts: Check port: #{port}");
            // Only sockets in the LISTENING state count, so established or closing connections
            // that use the same local port do not make it busy.
            var busy = NetworkConnectionsHelper.GetAllTcpConnections().Any(x =>
                x.LocalPort == port && x.State == NetworkConnectionsHelper.MibTcpState.LISTENING);
            SetupLogger.NLog.Info($"ApplicationPorts: Port busy: {busy}");
            return busy;
        }

        public static bool PortBusyItself(string productName, string instanceName, int port, ServerConfigurationTypes configurationType)
        {
            try
            {
                SetupLogger.NLog.Info($"ApplicationPorts: PortBusyItself('{instanceName}', {port}, {configurationType})");

                // The client keys are thrown away; only server keys go on to be checked.
                DOCsInstanceInformationProvider.SeparateDocsServersAndClients(ConfigurationKeyInfo
                                .GetAllProductsKeys()
                                .ToArray(),
                            out var _,
                            out var serversKeys);
                // EndRefresh in the finally block pairs with this call and runs on every exit path
                // from the try, including the early return true and the catch.
                ServerConfigurationInfo.BeginRefresh();
                SetupLogger.NLog.Info($"ApplicationPorts: Instances servers count: {serversKeys.Count}");

                var actualServers = serversKeys
                    .Select(sk => new ServerConfigurationInfo(sk, "Server", configurationType))
                    .Where(server => !server.ServiceInfo.State.OneOf(ServiceState.Stopped, ServiceState.Paused))
                    .ToList();
                SetupLogger.NLog.Info($"ApplicationPorts: Active instances count: {actualServers.Count}");
                foreach (var actualServer in actualServers)
                    SetupLogger.NLog.Info($"ApplicationPorts: Active instance '{actualServer.Key.InstanceName}'; Port: {actualServer.Port}; State: {actualServer.ServiceInfo.State}");
                foreach (var actualServer in actualServers)
                {
                    SetupLogger.NLog.Info($"ApplicationPorts: Check instance '{actualServer.Key.InstanceName}'; Port: {actualServer.Port}; State: {actualServer.ServiceInfo.State}");
                    // All three must match, with names compared case-insensitively: instance
                    // "Main" matches "MAIN" on the same port, but the same names on another port
                    // do not.
                    var serverIsThis = actualServer.Port == port && productName.Equals(actualServer.Key.ProductName, StringComparison.InvariantCultureIgnoreCase) && instanceName.Equals(actualServer.Key.InstanceName, StringComparison.InvariantCultureIgnoreCase);
                    SetupLogger.NLog.Info($"ApplicationPorts: This server: {serverIsThis}");
                    if (serverIsThis)
                        return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                SetupLogger.NLog.Error(ex);
                ExceptionForm.ShowDialog(ex);
                // On any failure the error is logged and shown to the user, and the port is
                // reported as held by this server.
                return true;
            }
            finally
            {
                ServerConfigurationInfo.EndRefresh();
            }
        }
    }
}
