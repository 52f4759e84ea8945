/*
 * Holds a server's name together with the compression and data serializer algorithms it offers, as
 * read-only properties set once in the constructor.
 */
using SelroLia.DOCs.Common;

namespace SelroLia.PdmFramework.Login
{
    internal sealed class ServerDescription
    {
        /// <summary>
        /// The arrays are stored as passed, with no copy and no null check.
        /// </summary>
        public ServerDescription(string serverName, CompressionAlgorithm[] compressionAlgorithms, DataSerializerAlgorithm[] dataSerializerAlgorithms)
        {
            ServerName = serverName;
            CompressionAlgorithms = compressionAlgorithms;
            DataSerializerAlgorithms = dataSerializerAlgorithms;
        }

        public string ServerName { get; }

        public CompressionAlgorithm[] CompressionAlgorithms { get; }

        public DataSerializerAlgorithm[] DataSerializerAlgorithms { get; }
    }
}
