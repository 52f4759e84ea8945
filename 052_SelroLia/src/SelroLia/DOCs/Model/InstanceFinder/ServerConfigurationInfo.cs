using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SelroLia.DOCs.Model.InstanceFinder
{
    /// <summary>
    /// One DOCs server found by the instance finder: from the registry (a server subsystem of an
    /// installed product, with its port, SQL server, database and service), or a running service or
    /// process that listens on a port a registered server claims.
    /// </summary>
    public class ServerConfigurationInfo
    {
        /// <summary>
        /// The registry entry of the server; for a service or process the first entry it was
        /// matched to, or null.
        /// </summary>
        public ConfigurationKeyInfo Key { get; }

        /// <summary>
        /// Every registry entry the service or process was matched to.
        /// </summary>
        public ConfigurationKeyInfo[] Keys { get; }

        public ServerConfigurationTypes ServerType { get; }

        /// <summary>
        /// The port from the registry, or the first port the process listens on; -1 when unknown.
        /// </summary>
        public int Port { get; }

        public int[] Ports { get; }

        public string SqlServer { get; }

        public string Database { get; }

        /// <summary>
        /// The database platform the server's registry entry names (value Platform).
        /// </summary>
        public string Platform { get; }

        /// <summary>
        /// The known ports the server uses.
        /// </summary>
        public int[] AllPorts => Ports.Where(port => port > 0).ToArray();

        /// <summary>
        /// The Windows service; null for a process that no service stands behind.
        /// </summary>
        public ServiceInfo ServiceInfo { get; }

        /// <summary>
        /// The executable that serves: the service's or the bare process's.
        /// </summary>
        public ServiceInfo Process { get; }

        /// <summary>
        /// True for a service found only through its link to a server's service (a database
        /// server's, for example).
        /// </summary>
        public bool IsLinkedService { get; }

        /// <summary>
        /// One reading of the installed services serves every entry built until
        /// <see cref="EndRefresh"/>.
        /// </summary>
        public static void BeginRefresh() => ServiceInfo.BeginSnapshot();

        public static void EndRefresh() => ServiceInfo.EndSnapshot();

        /// <summary>
        /// The server of the product's subsystem key: values Port, Server, Database and
        /// ServiceName.
        /// </summary>
        public ServerConfigurationInfo(ConfigurationKeyInfo key, string subSystemName, ServerConfigurationTypes type)
        {
            Key = key;
            Keys = new[] { key };
            ServerType = type;
            Port = -1;
            string serviceName = null;
            using (var subsystem = key.Key.OpenSubKey(subSystemName))
            {
                if (subsystem != null)
                {
                    if (int.TryParse(subsystem.GetValue("Port")?.ToString(), out var port))
                        Port = port;
                    SqlServer = subsystem.GetValue("Server")?.ToString();
                    Database = subsystem.GetValue("Database")?.ToString();
                    Platform = subsystem.GetValue("Platform")?.ToString();
                    serviceName = subsystem.GetValue("ServiceName")?.ToString();
                }
            }
            Ports = new[] { Port };
            ServiceInfo = new ServiceInfo(serviceName);
            Process = ServiceInfo;
        }

        public ServerConfigurationInfo(ConfigurationKeyInfo[] keys, ServiceInfo serviceInfo, IEnumerable<int> ports, bool isLinkedService)
            : this(keys, ports)
        {
            ServiceInfo = serviceInfo;
            Process = serviceInfo;
            IsLinkedService = isLinkedService;
        }

        public ServerConfigurationInfo(ConfigurationKeyInfo[] keys, Process process, IEnumerable<int> ports)
            : this(keys, ports)
        {
            Process = new ServiceInfo(process);
        }

        private ServerConfigurationInfo(ConfigurationKeyInfo[] keys, IEnumerable<int> ports)
        {
            Keys = keys;
            Key = keys.FirstOrDefault();
            Ports = ports.ToArray();
            Port = Ports.Length > 0 ? Ports[0] : -1;
        }
    }
}
