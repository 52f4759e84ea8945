namespace SelroLia.DOCs.Common.Connection
{
    /// <summary>
    /// What a found server offers: its name, its communication mode and the compression and data
    /// serializer algorithms it accepts (the login window offers only these); no communication mode
    /// when the server does not fix one.
    /// </summary>
    internal sealed class ServerDescription
    {
        public ServerDescription(string serverName, CommunicationMode? communication, CompressionAlgorithm[] compressionAlgorithms, DataSerializerAlgorithm[] dataSerializerAlgorithms)
        {
            ServerName = serverName;
            Communication = communication;
            CompressionAlgorithms = compressionAlgorithms;
            DataSerializerAlgorithms = dataSerializerAlgorithms;
        }

        public string ServerName { get; }

        public CommunicationMode? Communication { get; }

        public CompressionAlgorithm[] CompressionAlgorithms { get; }

        public DataSerializerAlgorithm[] DataSerializerAlgorithms { get; }
    }
}
