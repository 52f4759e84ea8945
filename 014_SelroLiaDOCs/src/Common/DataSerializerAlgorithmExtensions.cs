using System;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Short prefixes that name a serializer in endpoint addresses, gRPC method names and
	/// discovery answers. An empty or unknown prefix reads back as None.
	/// </summary>
	public static class DataSerializerAlgorithmExtensions
	{
		/// <summary>
		/// Name shown for the serializer (the connection settings list it by the library's name).
		/// </summary>
		public static string GetName(this DataSerializerAlgorithm algorithm) => algorithm.ToString();

		public static string GetPrefix(this DataSerializerAlgorithm algorithm)
		{
			switch (algorithm)
			{
				case DataSerializerAlgorithm.None:
					return String.Empty;
				case DataSerializerAlgorithm.Protobuf:
					return "pb";
				case DataSerializerAlgorithm.ZeroFormatter:
					return "zf";
				case DataSerializerAlgorithm.Text:
					return "txt";
				case DataSerializerAlgorithm.SystemBinary:
					return "bin";
				case DataSerializerAlgorithm.XmlFxc:
					return "xml";
				case DataSerializerAlgorithm.MessagePack:
					return "mp";
				case DataSerializerAlgorithm.Json:
					return "json";
				default:
					throw new ArgumentOutOfRangeException(nameof(algorithm), algorithm, null);
			}
		}

		public static DataSerializerAlgorithm ParsePrefix(string prefix)
		{
			switch (prefix?.Trim().ToLowerInvariant())
			{
				case "pb":
					return DataSerializerAlgorithm.Protobuf;
				case "zf":
					return DataSerializerAlgorithm.ZeroFormatter;
				case "txt":
					return DataSerializerAlgorithm.Text;
				case "bin":
					return DataSerializerAlgorithm.SystemBinary;
				case "xml":
					return DataSerializerAlgorithm.XmlFxc;
				case "mp":
					return DataSerializerAlgorithm.MessagePack;
				case "json":
					return DataSerializerAlgorithm.Json;
				default:
					return DataSerializerAlgorithm.None;
			}
		}
	}
}
