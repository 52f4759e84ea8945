/*
 * Holds the immutable outcome of address analysis: the original server string, the resolved name
 * and port, the instance, and the discovery details. It derives the display and connection strings
 * from these on each read. Extension values are read through a null-tolerant indexer.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.RPC.Services
{
    public sealed class ServiceSpecification
    {
        private readonly String _server;
        private readonly String _name;
        private readonly int _port;
        private readonly bool _stringConnectionToPort;
        private readonly Dictionary<String, String> _extensions;

        internal ServiceSpecification(
            String server,
            String name,
            int port,
            String instanceName,
            String version,
            bool stringConnectionToPort,
            bool udpDiscovery,
            CommunicationMode? communication,
            bool serverFinded,
            CompressionAlgorithm[] compressionAlgorithms,
            DataSerializerAlgorithm[] dataSerializerAlgorithms,
            Dictionary<String, String> extensions)
        {
            _server = server;
            _name = name;
            _port = port;
            this.InstanceName = instanceName;
            // A blank or whitespace version is stored as null, so callers only need a null check.
            this.Version = String.IsNullOrWhiteSpace(version) ? null : version;
            _stringConnectionToPort = stringConnectionToPort;
            this.UdpDiscovery = udpDiscovery;
            this.Communication = communication;
            this.ServerFinded = serverFinded;
            this.CompressionAlgorithms = compressionAlgorithms;
            this.DataSerializerAlgorithms = dataSerializerAlgorithms;
            _extensions = extensions;
        }

        public String Address
        {
            // With no resolved name, the original server string is returned. Otherwise it is
            // "name:port", for example "db1" and 5000 give "db1:5000".
            get => String.IsNullOrEmpty(_name) ? _server : $"{_name}:{_port}";
        }

        public bool ServerFinded { get; }

        public String ServerNameWithInstance
        {
            // Example: name "db1" with instance "main" gives "db1\main". With no instance it gives
            // "db1", and with no name it gives the original server string.
            get => String.IsNullOrEmpty(_name) ? _server : !String.IsNullOrEmpty(this.InstanceName) ? _name + @$"\{this.InstanceName}" : _name;
        }

        public String UserConnectionString
        {
            // The flag chooses the port form (Address) over the instance form
            // (ServerNameWithInstance).
            get => _stringConnectionToPort ? this.Address : this.ServerNameWithInstance;
        }

        public String InstanceName { get; }
        public String Version { get; }
        public bool UdpDiscovery { get; }
        public CommunicationMode? Communication { get; }
        public CompressionAlgorithm[] CompressionAlgorithms { get; }
        public DataSerializerAlgorithm[] DataSerializerAlgorithms { get; }

        public String this[String key]
        {
            get
            {
                // A null key is looked up as the empty string. A missing dictionary or key returns
                // null instead of throwing.
                if (_extensions == null || !_extensions.TryGetValue(key ?? String.Empty, out var value))
                {
                    return null;
                }
                return value;
            }
        }

        public override String ToString()
        {
            return this.UserConnectionString;
        }
    }
}
