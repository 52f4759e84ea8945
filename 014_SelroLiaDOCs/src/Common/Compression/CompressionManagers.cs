using System;
using System.IO;
using System.IO.Compression;
using System.ServiceModel.Channels;
using K4os.Compression.LZ4;
using K4os.Compression.LZ4.Streams;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.DataFormatters.Compression;

namespace SelroLia.DOCs.Common.Compression
{
	/// <summary>
	/// The shared shape of the built-in managers: arrays, segments and WCF buffers all go through
	/// the byte-array methods of the algorithm.
	/// </summary>
	internal abstract class ByteCompressionManager : ICompressionManager
	{
		public abstract CompressionAlgorithm Algorithm { get; }

		protected abstract byte[] Compress(byte[] bytes, int offset, int count);

		protected abstract byte[] Decompress(byte[] bytes, int offset, int count);

		public abstract Stream GetCompressStream(Stream stream);

		public abstract Stream GetDecompressStream(Stream stream);

		public Func<byte[], byte[]> GetCompressor() => bytes => Compress(bytes, 0, bytes.Length);

		public Func<byte[], byte[]> GetDecompressor() => bytes => Decompress(bytes, 0, bytes.Length);

		/// <summary>
		/// The result is in a pool array: the transports give a sent segment back to the pool.
		/// </summary>
		public Func<ArraySegment<byte>, ArraySegment<byte>> GetSegmentCompressor()
			=> segment =>
			{
				byte[] compressed = Compress(segment.Array, segment.Offset, segment.Count);
				byte[] result = Helpers.ArrayBuffers<byte>.RentCheck(compressed.Length);
				Buffer.BlockCopy(compressed, 0, result, 0, compressed.Length);
				return new ArraySegment<byte>(result, 0, compressed.Length);
			};

		public Func<ArraySegment<byte>, ArraySegment<byte>> GetSegmentDecompressor()
			=> segment => new ArraySegment<byte>(Decompress(segment.Array, segment.Offset, segment.Count));

		/// <summary>
		/// The input buffer goes back to the pool; the result is a pool buffer with messageOffset
		/// bytes left free in front.
		/// </summary>
		public ArraySegment<byte> CompressBuffer(ArraySegment<byte> buffer, BufferManager bufferManager, int messageOffset)
		{
			byte[] compressed = Compress(buffer.Array, buffer.Offset, buffer.Count);
			byte[] result = bufferManager.TakeBuffer(messageOffset + compressed.Length);
			Buffer.BlockCopy(compressed, 0, result, messageOffset, compressed.Length);
			bufferManager.ReturnBuffer(buffer.Array);
			return new ArraySegment<byte>(result, messageOffset, compressed.Length);
		}

		public ArraySegment<byte> DecompressBuffer(ArraySegment<byte> buffer, BufferManager bufferManager)
		{
			byte[] decompressed = Decompress(buffer.Array, buffer.Offset, buffer.Count);
			byte[] result = bufferManager.TakeBuffer(decompressed.Length);
			Buffer.BlockCopy(decompressed, 0, result, 0, decompressed.Length);
			bufferManager.ReturnBuffer(buffer.Array);
			return new ArraySegment<byte>(result, 0, decompressed.Length);
		}
	}

	internal sealed class GZipCompressionManager : ByteCompressionManager
	{
		public override CompressionAlgorithm Algorithm => CompressionAlgorithm.GZip;

		protected override byte[] Compress(byte[] bytes, int offset, int count)
		{
			using (var output = new MemoryStream())
			{
				using (var gzip = new GZipStream(output, CompressionLevel.Fastest, true))
					gzip.Write(bytes, offset, count);
				return output.ToArray();
			}
		}

		protected override byte[] Decompress(byte[] bytes, int offset, int count)
		{
			using (var input = new MemoryStream(bytes, offset, count, false))
			using (var gzip = new GZipStream(input, CompressionMode.Decompress))
			using (var output = new MemoryStream())
			{
				gzip.CopyTo(output);
				return output.ToArray();
			}
		}

		public override Stream GetCompressStream(Stream stream) => new GZipStream(stream, CompressionLevel.Fastest);

		public override Stream GetDecompressStream(Stream stream) => new GZipStream(stream, CompressionMode.Decompress);
	}

	/// <summary>
	/// Zstandard, through the helpers of part 023.
	/// </summary>
	internal sealed class ZstdCompressionManager : ByteCompressionManager
	{
		public override CompressionAlgorithm Algorithm => CompressionAlgorithm.ZSTD;

		protected override byte[] Compress(byte[] bytes, int offset, int count)
		{
			var segment = ZSTDHelper.Compress(new ArraySegment<byte>(bytes, offset, count));
			return ToArray(segment);
		}

		protected override byte[] Decompress(byte[] bytes, int offset, int count)
		{
			var segment = ZSTDHelper.Decompress(new ArraySegment<byte>(bytes, offset, count));
			return ToArray(segment);
		}

		private static byte[] ToArray(ArraySegment<byte> segment)
		{
			// 023 gives a default segment (no array) for an empty input.
			if (segment.Array == null)
				return Array.Empty<byte>();
			if (segment.Offset == 0 && segment.Count == segment.Array.Length)
				return segment.Array;
			var result = new byte[segment.Count];
			Buffer.BlockCopy(segment.Array, segment.Offset, result, 0, segment.Count);
			return result;
		}

		public override Stream GetCompressStream(Stream stream) => ZSTDHelper.GetCompressStream(stream);

		public override Stream GetDecompressStream(Stream stream) => ZSTDHelper.GetDecompressStream(stream);
	}

	/// <summary>
	/// LZ4 at its fast level (the K4os.Compression.LZ4 packages): a block is pickled with its
	/// length, a stream is LZ4's frame format.
	/// </summary>
	internal sealed class Lz4CompressionManager : ByteCompressionManager
	{
		public override CompressionAlgorithm Algorithm => CompressionAlgorithm.LZ4;

		protected override byte[] Compress(byte[] bytes, int offset, int count) => LZ4Pickler.Pickle(bytes, offset, count, LZ4Level.L00_FAST);

		protected override byte[] Decompress(byte[] bytes, int offset, int count) => LZ4Pickler.Unpickle(bytes, offset, count);

		public override Stream GetCompressStream(Stream stream) => LZ4Stream.Encode(stream, LZ4Level.L00_FAST);

		public override Stream GetDecompressStream(Stream stream) => LZ4Stream.Decode(stream);
	}
}
