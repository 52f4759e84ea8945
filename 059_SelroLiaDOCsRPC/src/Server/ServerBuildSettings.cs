/*
 * Immutable description of one service endpoint a server builds: the service info, owning
 * settings, address, implementation type and the chosen serializer and compression pair. The
 * constructor null-checks the four reference arguments and takes the two algorithm values without
 * validation.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Server
{
    public sealed class ServerBuildSettings
    {
        public ServerBuildSettings(
            ServiceInfo info,
            ServerSettings settings,
            String serviceAddress,
            Type serviceType,
            DataSerializerAlgorithm dataSerializer,
            CompressionAlgorithm compression)
        {
            this.Info = info ?? throw new ArgumentNullException(nameof(info));
            this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.ServiceAddress = serviceAddress ?? throw new ArgumentNullException(nameof(serviceAddress));
            this.ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
            this.DataSerializer = dataSerializer;
            this.Compression = compression;
            // SPN and LdapUrl are read once here, so replacing them on settings afterwards does
            // not change this object.
            this.SPN = settings.SPN;
            this.LdapUrl = settings.LdapUrl;
        }

        public ServiceInfo Info { get; }
        public ServerSettings Settings { get; }
        public String ServiceAddress { get; }
        public Type ServiceType { get; }

        public DataSerializerAlgorithm DataSerializer { get; }
        public CompressionAlgorithm Compression { get; }

        public String SPN { get; }
        public String LdapUrl { get; }

        public override String ToString()
        {
            // Reads like "Name on address with serializer + compression", with EnumToString used
            // for both algorithms.
            return $"{this.Info.Name} on {this.ServiceAddress} with {this.DataSerializer.EnumToString()} + {this.Compression.EnumToString()}";
        }
    }
}
