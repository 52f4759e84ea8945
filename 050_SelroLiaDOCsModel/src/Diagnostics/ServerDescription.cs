using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Diagnostics
{
	/// <summary>
	/// Описание найденного сервера приложений: его имя, режим коммуникации и алгоритмы сжатия и
	/// сериализации, которые он принимает.
	/// </summary>
	public sealed class ServerDescription
	{
		internal ServerDescription(string serverName, CommunicationMode communication, CompressionAlgorithm[] compressionAlgorithms, DataSerializerAlgorithm[] dataSerializerAlgorithms)
		{
			ServerName = serverName;
			Communication = communication;
			CompressionAlgorithms = compressionAlgorithms;
			DataSerializerAlgorithms = dataSerializerAlgorithms;
		}

		public string ServerName { get; }

		public CommunicationMode Communication { get; }

		public CompressionAlgorithm[] CompressionAlgorithms { get; }

		public DataSerializerAlgorithm[] DataSerializerAlgorithms { get; }
	}
}
