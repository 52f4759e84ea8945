using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Compression;
using SelroLia.DOCs.Common.Helpers;

using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
	/// <summary>
	/// The WCF encoder's path: a pooled message buffer compressed with room left for framing in
	/// front, then decompressed back.
	/// </summary>
	public class CompressionManagerTests
	{
		[Theory]
		[InlineData(CompressionAlgorithm.GZip)]
		[InlineData(CompressionAlgorithm.ZSTD)]
		public void MessageBuffer_RoundTrips_KeepingTheFramingOffset(CompressionAlgorithm algorithm)
		{
			var pool = BufferManager.CreateBufferManager(1 << 20, 1 << 16);
			byte[] message = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<Envelope>payload</Envelope>", 200)));
			byte[] pooled = pool.TakeBuffer(message.Length + 8);
			Buffer.BlockCopy(message, 0, pooled, 8, message.Length);

			var compressed = CompressionManager.CompressBuffer(new ArraySegment<byte>(pooled, 8, message.Length), pool, 4, algorithm);
			Assert.Equal(4, compressed.Offset);
			Assert.True(compressed.Count < message.Length);

			var restored = CompressionManager.DecompressBuffer(compressed, pool, algorithm);
			Assert.Equal(message, restored.Array.Skip(restored.Offset).Take(restored.Count).ToArray());
		}

		// The gRPC transport's path: a serialized payload compressed as a segment, whose array the
		// transport gives back to the shared pool once sent, and decompressed on receipt.
		[Theory]
		[InlineData(CompressionAlgorithm.GZip)]
		[InlineData(CompressionAlgorithm.ZSTD)]
		[InlineData(CompressionAlgorithm.LZ4)]
		public void Segment_RoundTrips_AndIsSentInAPooledArray(CompressionAlgorithm algorithm)
		{
			byte[] payload = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("payload", 300)));

			var compressed = CompressionManager.GetSegmentCompressor(algorithm)(new ArraySegment<byte>(payload));
			var restored = CompressionManager.GetSegmentDecompressor(algorithm)(compressed);
			ArrayBuffers<byte>.ReturnSegment(compressed);

			Assert.True(compressed.Count < payload.Length);
			Assert.Equal(payload, restored.Array.Skip(restored.Offset).Take(restored.Count).ToArray());
		}

		[Fact]
		public void Uncompressed_HasNoCompressor_AndBuffersPassThrough()
		{
			Assert.Null(CompressionManager.GetCompressor(CompressionAlgorithm.None));
			var buffer = new ArraySegment<byte>(new byte[] { 1, 2, 3 }, 1, 2);
			Assert.Equal(buffer, CompressionManager.CompressBuffer(buffer, BufferManager.CreateBufferManager(1024, 1024), 0, CompressionAlgorithm.None));
		}
	}
}
