using System;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Short prefixes that name a compression in endpoint addresses, gRPC method names, error keys
	/// and discovery answers. An empty or unknown prefix reads back as None.
	/// </summary>
	public static class CompressionAlgorithmExtensions
	{
		/// <summary>
		/// Name shown for the compression (the connection settings list it by the library's name).
		/// </summary>
		public static string GetName(this CompressionAlgorithm algorithm) => algorithm.ToString();

		public static string GetPrefix(this CompressionAlgorithm algorithm)
		{
			switch (algorithm)
			{
				case CompressionAlgorithm.None:
					return String.Empty;
				case CompressionAlgorithm.GZip:
					return "gz";
				case CompressionAlgorithm.LZMA:
					return "lzma";
				case CompressionAlgorithm.LZ4:
					return "lz4";
				case CompressionAlgorithm.LZ4High:
					return "lz4h";
				case CompressionAlgorithm.ZSTD:
					return "zstd";
				default:
					throw new ArgumentOutOfRangeException(nameof(algorithm), algorithm, null);
			}
		}

		public static CompressionAlgorithm ParsePrefix(string prefix)
		{
			switch (prefix?.Trim().ToLowerInvariant())
			{
				case "gz":
					return CompressionAlgorithm.GZip;
				case "lzma":
					return CompressionAlgorithm.LZMA;
				case "lz4":
					return CompressionAlgorithm.LZ4;
				case "lz4h":
					return CompressionAlgorithm.LZ4High;
				case "zstd":
					return CompressionAlgorithm.ZSTD;
				default:
					return CompressionAlgorithm.None;
			}
		}
	}
}
