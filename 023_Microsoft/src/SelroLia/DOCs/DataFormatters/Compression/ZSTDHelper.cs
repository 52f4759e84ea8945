/*
 * Compresses and decompresses data in the zstd format through ZstdSharp, for pooled WCF buffers,
 * byte arrays, array segments and wrapping streams. The buffer methods reuse one compressor and
 * one decompressor per thread and recycle arrays through a BufferManager. The array and segment
 * methods run each call through fresh in-memory zstd streams. The buffer methods hand the input
 * array back to the pool, so callers must not use it afterwards.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceModel.Channels;
using System.Threading;
using ZstdSharp;

namespace SelroLia.DOCs.DataFormatters.Compression
{
    public static class ZSTDHelper
    {
        /// <summary>
        /// Each thread lazily builds its own level-3 compressor on first use, so the buffer methods
        /// reuse it without sharing it across threads.
        /// </summary>
        private static readonly ThreadLocal<Compressor> _compressor = new ThreadLocal<Compressor>(() => new Compressor(3));
        private static readonly ThreadLocal<Decompressor> _decompressor = new ThreadLocal<Decompressor>(() => new Decompressor());

        /// <summary>
        /// Leaves messageOffset free bytes before the compressed data; for example, offset 4 and
        /// 100 compressed bytes take a pooled buffer of at least 104 and return the segment
        /// starting at 4 with count 100.
        /// </summary>
        public static ArraySegment<byte> CompressBuffer(ArraySegment<byte> buffer, BufferManager bufferManager, int messageOffset)
        {
            var compressedBytes = _compressor.Value.Wrap(buffer);

            int totalLength = messageOffset + compressedBytes.Length;
            var result = bufferManager.TakeBuffer(totalLength);
            compressedBytes.CopyTo(new Span<byte>(result, messageOffset, compressedBytes.Length));

            // The input goes back to the pool only after Wrap has produced its own output, because
            // the pool may hand that array out again.
            bufferManager.ReturnBuffer(buffer.Array);

            return new ArraySegment<byte>(result, messageOffset, compressedBytes.Length);
        }

        public static ArraySegment<byte> DecompressBuffer(ArraySegment<byte> buffer, BufferManager bufferManager)
        {
            var decompressedBytes = _decompressor.Value.Unwrap(buffer);

            var result = bufferManager.TakeBuffer(decompressedBytes.Length);

            // Returning the input here is allowed because the copy below reads only from the
            // Unwrap output.
            bufferManager.ReturnBuffer(buffer.Array);

            decompressedBytes.CopyTo(new Span<byte>(result));

            return new ArraySegment<byte>(result, 0, decompressedBytes.Length);
        }

        public static Stream GetCompressStream(Stream stream)
        {
            return new CompressionStream(stream);
        }

        public static Stream GetDecompressStream(Stream stream)
        {
            return new DecompressionStream(stream);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] Compress(byte[] bytes)
        {
            if (bytes == null)
                return null;

            using (MemoryStream memory = new MemoryStream(bytes.Length))
            using (CompressionStream compress = new CompressionStream(memory))
            {
                compress.Write(bytes, 0, bytes.Length);
                // Closing finishes the zstd frame, so ToArray sees the complete compressed output.
                compress.Close();
                return memory.ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] Decompress(byte[] bytes)
        {
            if (bytes == null)
                return null;

            using (MemoryStream memory = new MemoryStream(bytes))
            using (DecompressionStream decompress = new DecompressionStream(memory))
            using (MemoryStream decompressedMemory = new MemoryStream())
            {
                decompress.CopyTo(decompressedMemory);
                return decompressedMemory.ToArray();
            }
        }

        public static ArraySegment<byte> Compress(ArraySegment<byte> buffer)
        {
            // An empty input yields a default segment whose array is null, not an empty array.
            if (buffer.Count == 0)
                return default;

            // Alloc memory in one turn
            using (MemoryStream memory = new MemoryStream(buffer.Count))
            using (CompressionStream compress = new CompressionStream(memory))
            {
                compress.Write(buffer.Array, buffer.Offset, buffer.Count);
                compress.Close();
                // TryGetBuffer exposes the stream's own array without copying it, and that array
                // can be longer than Count, so callers must respect Count.
                return memory.TryGetBuffer(out ArraySegment<byte> arraySegment) ? arraySegment : default;
            }
        }

        public static ArraySegment<byte> Decompress(ArraySegment<byte> buffer)
        {
            if (buffer.Count == 0)
                return default;

            using (MemoryStream memory = new MemoryStream(buffer.Array, buffer.Offset, buffer.Count))
            using (DecompressionStream decompress = new DecompressionStream(memory))
            using (MemoryStream decompressedMemory = new MemoryStream())
            {
                decompress.CopyTo(decompressedMemory);
                return decompressedMemory.TryGetBuffer(out var arraySegment) ? arraySegment : default;
            }
        }
    }
}
