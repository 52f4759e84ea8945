using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Channels;
using SelroLia.DOCs.Common.DataSerializers;

namespace SelroLia.DOCs.Common.Compression
{
	/// <summary>
	/// The compressions of the RPC wire and of data files: one ICompressionManager per
	/// CompressionAlgorithm. GZip, ZSTD and LZ4 are built in; other algorithms come from the
	/// ICompressionRegistrator classes of the loaded product assemblies. The delegate getters give
	/// null for None or an algorithm no manager serves (callers then send the bytes as they are);
	/// the stream and buffer methods pass the data through for None and refuse an unserved
	/// algorithm.
	/// </summary>
	public static class CompressionManager
	{
		private static readonly ConcurrentDictionary<CompressionAlgorithm, ICompressionManager> _managers = new ConcurrentDictionary<CompressionAlgorithm, ICompressionManager>();
		private static readonly HashSet<Assembly> _scannedAssemblies = new HashSet<Assembly>();

		static CompressionManager()
		{
			_managers[CompressionAlgorithm.GZip] = new GZipCompressionManager();
			_managers[CompressionAlgorithm.ZSTD] = new ZstdCompressionManager();
			_managers[CompressionAlgorithm.LZ4] = new Lz4CompressionManager();
		}

		public static Func<byte[], byte[]> GetCompressor(CompressionAlgorithm algorithm) => FindManager(algorithm)?.GetCompressor();

		public static Func<byte[], byte[]> GetDecompressor(CompressionAlgorithm algorithm) => FindManager(algorithm)?.GetDecompressor();

		public static Func<ArraySegment<byte>, ArraySegment<byte>> GetSegmentCompressor(CompressionAlgorithm algorithm) => FindManager(algorithm)?.GetSegmentCompressor();

		public static Func<ArraySegment<byte>, ArraySegment<byte>> GetSegmentDecompressor(CompressionAlgorithm algorithm) => FindManager(algorithm)?.GetSegmentDecompressor();

		/// <summary>
		/// A stream that compresses what is written to it into <paramref name="stream"/>.
		/// </summary>
		public static Stream GetCompressStream(Stream stream, CompressionAlgorithm algorithm)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));
			return algorithm == CompressionAlgorithm.None ? stream : GetManager(algorithm).GetCompressStream(stream);
		}

		/// <summary>
		/// A stream that reads <paramref name="stream"/> decompressed.
		/// </summary>
		public static Stream GetDecompressStream(Stream stream, CompressionAlgorithm algorithm)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));
			return algorithm == CompressionAlgorithm.None ? stream : GetManager(algorithm).GetDecompressStream(stream);
		}

		public static ArraySegment<byte> CompressBuffer(ArraySegment<byte> buffer, BufferManager bufferManager, int messageOffset, CompressionAlgorithm algorithm)
			=> algorithm == CompressionAlgorithm.None ? buffer : GetManager(algorithm).CompressBuffer(buffer, bufferManager, messageOffset);

		public static ArraySegment<byte> DecompressBuffer(ArraySegment<byte> buffer, BufferManager bufferManager, CompressionAlgorithm algorithm)
			=> algorithm == CompressionAlgorithm.None ? buffer : GetManager(algorithm).DecompressBuffer(buffer, bufferManager);

		private static ICompressionManager GetManager(CompressionAlgorithm algorithm)
			=> FindManager(algorithm) ?? throw new NotSupportedException($"{nameof(CompressionAlgorithm)}.{algorithm}");

		private static ICompressionManager FindManager(CompressionAlgorithm algorithm)
		{
			if (algorithm == CompressionAlgorithm.None)
				return null;

			ScanAssemblies();
			return _managers.TryGetValue(algorithm, out var manager) ? manager : null;
		}

		/// <summary>
		/// Takes, once per loaded product assembly, the managers of its ICompressionRegistrator
		/// classes (a built-in algorithm is kept).
		/// </summary>
		private static void ScanAssemblies()
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			lock (_scannedAssemblies)
			{
				foreach (var assembly in assemblies)
				{
					if (!DataSerializerManager.IsProductAssembly(assembly) || !_scannedAssemblies.Add(assembly))
						continue;

					foreach (var type in DataSerializerManager.GetLoadableTypes(assembly))
					{
						bool isRegistrator;
						try
						{
							isRegistrator = typeof(ICompressionRegistrator).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract
								&& !type.ContainsGenericParameters && type.GetConstructor(Type.EmptyTypes) != null;
						}
						catch (TypeLoadException)
						{
							isRegistrator = false;
						}

						if (!isRegistrator)
							continue;

						foreach (var manager in ((ICompressionRegistrator)Activator.CreateInstance(type)).GetManagers() ?? Enumerable.Empty<ICompressionManager>())
						{
							if (manager != null && manager.Algorithm != CompressionAlgorithm.GZip && manager.Algorithm != CompressionAlgorithm.ZSTD && manager.Algorithm != CompressionAlgorithm.LZ4)
								_managers[manager.Algorithm] = manager;
						}
					}
				}
			}
		}
	}
}
