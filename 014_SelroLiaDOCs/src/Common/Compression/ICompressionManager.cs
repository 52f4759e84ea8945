/*
 * Offers compress and decompress for one CompressionAlgorithm in four forms: byte-array and
 * array-segment delegates, wrapping streams, and WCF pooled buffers. The Get methods return
 * delegates a caller can hold and reuse; CompressBuffer also takes a BufferManager and a message
 * offset.
 */
using System;
using System.IO;
using System.ServiceModel.Channels;

namespace SelroLia.DOCs.Common.Compression
{
    public interface ICompressionManager
    {
        CompressionAlgorithm Algorithm { get; }

        Func<byte[], byte[]> GetCompressor();
        Func<byte[], byte[]> GetDecompressor();

        Func<ArraySegment<byte>, ArraySegment<byte>> GetSegmentCompressor();
        Func<ArraySegment<byte>, ArraySegment<byte>> GetSegmentDecompressor();

        Stream GetCompressStream(Stream stream);
        Stream GetDecompressStream(Stream stream);

        ArraySegment<byte> CompressBuffer(ArraySegment<byte> buffer, BufferManager bufferManager, int messageOffset);
        ArraySegment<byte> DecompressBuffer(ArraySegment<byte> buffer, BufferManager bufferManager);
    }
}
