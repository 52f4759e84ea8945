/*
 * Routes server creation, client creation and discovery to a transport-specific IServiceManager,
 * which is loaded from an additional assembly the first time its CommunicationMode is used.
 * LoadManager caches each loaded manager in a concurrent dictionary, using a double-checked lock.
 * GetBuilder turns a failed load into an InvalidOperationException. AnalyzeAddress and its async
 * twin parse either a "server\instance" or a "host[:port]" address, run the matching Discovery
 * overload, and hand everything to DiscoveryService.CreateServiceSpecification. When no mode is
 * given, the discovery overloads call DiscoveryClient or StandardNetworkDiscoverySearcher directly
 * and load no assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Discovery;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.RPC.Services
{
    public static class ServiceManager
    {
        /// <summary>
        /// Cache of loaded managers, keyed by mode. Only LoadManagerCore adds entries, and reads on
        /// the fast path take no lock.
        /// </summary>
        private static readonly ConcurrentDictionary<CommunicationMode, IServiceManager> _services = new ConcurrentDictionary<CommunicationMode, IServiceManager>();
        /// <summary>
        /// Maps each supported mode to the assembly file that holds its manager. It is only read
        /// after static initialisation.
        /// </summary>
        private static readonly Dictionary<CommunicationMode, string> _assemblies = new Dictionary<CommunicationMode, string>
        {
            { CommunicationMode.WCF, AdditionalAssemblies.WCF },
            { CommunicationMode.GRPC, AdditionalAssemblies.GRPC },
            // The product's HttpNet transport is not shipped: its mode (HTTP/2 on a port) is carried by gRPC.
            { CommunicationMode.HttpNet, AdditionalAssemblies.GRPC }
        };

        /// <summary>
        /// The manager for settings.Communication builds the server. A mode with no assembly entry
        /// throws NotSupportedException, and an assembly without a usable manager throws
        /// InvalidOperationException.
        /// </summary>
        public static ServerContainment Create(
            ServerSettings settings)
        {
            if (settings is null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            var communication = settings.Communication;
            var builder = GetBuilder(communication);
            var channel = builder.Create(settings);
            return channel;
        }

        /// <summary>
        /// Works like the server overload, but the manager builds a client of type TClient.
        /// </summary>
        public static TClient Create<TClient>(
            ClientSettings settings)
            where TClient : ServiceClient
        {
            if (settings is null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            var communication = settings.Communication;
            var builder = GetBuilder(communication);
            var channel = builder.Create<TClient>(settings);
            return channel;
        }

        /// <summary>
        /// Example: "db1\main" looks the instance up by name, and server name and port then come
        /// from the discovery result. "db1:5000" gives server "db1", port 5000 and instanceName
        /// true. "db1" keeps defaultPort with instanceName false.
        /// </summary>
        public static ServiceSpecification AnalyzeAddress(
            String serverAddress,
            String serviceName,
            int defaultPort,
            bool udpDiscovery = true,
            CommunicationMode? communication = default,
            TimeSpan searchTime = new TimeSpan())
        {
            if (String.IsNullOrEmpty(serverAddress))
            {
                throw new ArgumentNullException(nameof(serverAddress));
            }

            String serverName = null;
            int port = 0;
            bool instanceName = false;

            // Only exactly two non-empty parts select the instance lookup. Anything else, such as
            // "a\" or "a\b\c", goes through the host:port branch with the whole string.
            var splitId = serverAddress.Split('\\');
            DiscoveryService discoveryService = null;

            if (splitId.Length == 2 && !String.IsNullOrEmpty(splitId[0]) && !String.IsNullOrEmpty(splitId[1]))
            {
                // Forced to true so the specification records discovery even when the caller
                // passed false.
                udpDiscovery = true;
                discoveryService = Discovery(
                    serverName: splitId[0],
                    instanceName: splitId[1],
                    serviceName,
                    communication: communication,
                    searchTime: searchTime);

                // If nothing is found, serverName stays null and port stays 0, and the null result
                // is still passed on.
                if (discoveryService != null)
                {
                    serverName = discoveryService.ServerName;
                    port = discoveryService.Port;
                }
            }
            else
            {
                port = defaultPort;
                serverName = serverAddress;
                var splitPort = serverAddress.Split(':');

                // Only the last colon-separated segment is tried as a port, and the earlier
                // segments are joined back with ':'. If that segment is not an integer, the whole
                // address is kept with defaultPort.
                if (splitPort.Length != 1 && int.TryParse(splitPort[splitPort.Length - 1], out var p))
                {
                    var hostname = new string[splitPort.Length - 1];
                    Array.Copy(splitPort, hostname, splitPort.Length - 1);

                    serverName = string.Join(":", hostname);
                    port = p;
                    instanceName = true;
                }

                // Without UDP discovery, discoveryService stays null and the specification is
                // built from the parsed values alone.
                if (udpDiscovery)
                {
                    discoveryService = Discovery(
                        serverName,
                        port: port,
                        serviceName,
                        communication: communication,
                        searchTime: searchTime);
                }
            }

            return DiscoveryService.CreateServiceSpecification(serverAddress, serverName, port, instanceName, udpDiscovery, communication, discoveryService);
        }

        /// <summary>
        /// Mirrors AnalyzeAddress step for step. The token is only passed to the discovery calls,
        /// and ConfigureAwait(false) keeps the continuations off the caller's context.
        /// </summary>
        public static async Task<ServiceSpecification> AnalyzeAddressAsync(
            String serverAddress,
            String serviceName,
            int defaultPort,
            bool udpDiscovery = true,
            CommunicationMode? communication = default,
            TimeSpan searchTime = new TimeSpan(),
            CancellationToken cancellationToken = default)
        {
            if (String.IsNullOrEmpty(serverAddress))
            {
                throw new ArgumentNullException(nameof(serverAddress));
            }

            String serverName = null;
            int port = 0;
            bool instanceName = false;

            var splitId = serverAddress.Split('\\');
            DiscoveryService discoveryService = null;

            if (splitId.Length == 2 && !String.IsNullOrEmpty(splitId[0]) && !String.IsNullOrEmpty(splitId[1]))
            {
                udpDiscovery = true;
                discoveryService = await DiscoveryAsync(
                    serverName: splitId[0],
                    instanceName: splitId[1],
                    serviceName,
                    communication: communication,
                    searchTime: searchTime,
                    cancellationToken: cancellationToken).ConfigureAwait(false);
                if (discoveryService != null)
                {
                    serverName = discoveryService.ServerName;
                    port = discoveryService.Port;
                }
            }
            else
            {
                port = defaultPort;
                serverName = serverAddress;
                var splitPort = serverAddress.Split(':');

                if (splitPort.Length != 1 && int.TryParse(splitPort[splitPort.Length - 1], out var p))
                {
                    var hostname = new string[splitPort.Length - 1];
                    Array.Copy(splitPort, hostname, splitPort.Length - 1);

                    serverName = string.Join(":", hostname);
                    port = p;
                    instanceName = true;
                }

                if (udpDiscovery)
                {
                    discoveryService = await DiscoveryAsync(
                        serverName: serverName,
                        port: port,
                        serviceName: serviceName,
                        communication: communication,
                        searchTime: searchTime,
                        cancellationToken: cancellationToken).ConfigureAwait(false);
                }
            }

            return DiscoveryService.CreateServiceSpecification(serverAddress, serverName, port, instanceName, udpDiscovery, communication, discoveryService);
        }

        /// <summary>
        /// With a mode, the transport manager supplies the searcher. Without one, a standard
        /// searcher is built here and no assembly is loaded.
        /// </summary>
        public static NetworkDiscoverySearcher Discovery(string serviceName, CommunicationMode? communication = null)
        {
            if (communication != null)
            {
                var builder = GetBuilder(communication.Value);
                var discoveryService = builder.Discovery(serviceName);
                return discoveryService;
            }
            else
            {
                var client = new StandardNetworkDiscoverySearcher(serviceName);
                return client;
            }
        }

        /// <summary>
        /// Looks a service up by server and instance name. DiscoveryClient.Search takes serviceName
        /// first, so the argument order differs from this method's.
        /// </summary>
        public static DiscoveryService Discovery(
            String serverName,
            String instanceName,
            String serviceName,
            CommunicationMode? communication = null,
            TimeSpan searchTime = new TimeSpan())
        {
            if (communication != null)
            {
                var builder = GetBuilder(communication.Value);
                var discoveryService = builder.Discovery(serverName, instanceName, serviceName, searchTime);
                return discoveryService;
            }
            else
            {
                var discoveryService = DiscoveryClient.Search(serviceName, serverName, instanceName, searchTime);
                return discoveryService;
            }
        }

        /// <summary>
        /// The task is returned directly rather than awaited. An exception from GetBuilder is
        /// therefore thrown at the call, not stored in the task.
        /// </summary>
        public static Task<DiscoveryService> DiscoveryAsync(
            String serverName,
            String instanceName,
            String serviceName,
            CommunicationMode? communication = null,
            TimeSpan searchTime = new TimeSpan(),
            CancellationToken cancellationToken = default)
        {
            if (communication != null)
            {
                var builder = GetBuilder(communication.Value);
                return builder.DiscoveryAsync(serverName, instanceName, serviceName, searchTime, cancellationToken);
            }
            else
            {
                return DiscoveryClient.SearchAsync(serviceName, serverName, instanceName, searchTime, cancellationToken);
            }
        }

        /// <summary>
        /// Looks a service up by server name and port, either through the transport manager or
        /// through DiscoveryClient.
        /// </summary>
        public static DiscoveryService Discovery(
            String serverName,
            int port,
            String serviceName,
            CommunicationMode? communication = null,
            TimeSpan searchTime = new TimeSpan())
        {
            if (communication != null)
            {
                var builder = GetBuilder(communication.Value);
                var discoveryService = builder.Discovery(serverName, port, serviceName, searchTime);
                return discoveryService;
            }
            else
            {
                var discoveryService = DiscoveryClient.Search(serviceName, serverName, port, searchTime);
                return discoveryService;
            }
        }

        /// <summary>
        /// As with the instance overload, a mode lookup failure throws at the call, before any task
        /// exists.
        /// </summary>
        public static Task<DiscoveryService> DiscoveryAsync(
            String serverName,
            int port,
            String serviceName,
            CommunicationMode? communication = null,
            TimeSpan searchTime = new TimeSpan(),
            CancellationToken cancellationToken = default)
        {
            if (communication != null)
            {
                var builder = GetBuilder(communication.Value);
                return builder.DiscoveryAsync(serverName, port, serviceName, searchTime, cancellationToken);
            }
            else
            {
                return DiscoveryClient.SearchAsync(serviceName, serverName, port, searchTime, cancellationToken);
            }
        }

        /// <summary>
        /// The lock-free check serves the common case. The second check inside the lock stops two
        /// threads from loading the same assembly. A null result is not cached, so a failed load is
        /// tried again on the next call.
        /// </summary>
        private static IServiceManager LoadManager(CommunicationMode mode)
        {
            if (_services.TryGetValue(mode, out var value))
                return value;
            lock (_services)
            {
                if (_services.TryGetValue(mode, out value))
                    return value;
                // Only the WCF, GRPC and HttpNet modes have a library entry; any other mode throws
                // NotSupportedException.
                if (!_assemblies.TryGetValue(mode, out var fileName))
                    throw new NotSupportedException($"{mode.EnumToString()} library not found");
                var manager = LoadManagerCore(mode, fileName);
                return manager;
            }
        }

        private static IServiceManager LoadManagerCore(CommunicationMode mode, String assemblyFileName)
        {
            // Looks in the named assembly for a type that implements IServiceManager. A missing
            // type yields null, which GetBuilder reports.
            var loader = new AssemblyLoader(assemblyFileName);
            var type = loader.GetInterfaceInAssembly<IServiceManager>(false);
            if (type is null)
                return null;

            // GetUninitializedObject creates the instance without running any constructor or field
            // initialiser, so the manager type must not depend on them.
            var value = FormatterServices.GetUninitializedObject(type) as IServiceManager;
            if (value is null)
                return null;

            // Runs under LoadManager's lock, and the cache is filled only here, so at most one
            // manager per mode is stored.
            _services.TryAdd(mode, value);
            return value;
        }

        private static IServiceManager GetBuilder(CommunicationMode communication)
        {
            var builder = LoadManager(communication);
            return builder ?? throw new InvalidOperationException($"{communication.EnumToString()} library not found");
        }
    }
}
