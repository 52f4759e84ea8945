/*
 * Moves bytes between streams, byte arrays and array segments, using scratch buffers from
 * ArrayBuffers<byte>.Rent that are handed back with Return after each copy loop. The copy routines
 * feed the conversion helpers: Copy fills a new MemoryStream, ToMemoryStream and ToBytes reuse a
 * MemoryStream source where they can, and Convert runs a caller's stream transform between byte
 * arrays or segments. Combine and Trim build arrays with Buffer.BlockCopy, and
 * EqualBytesLongUnrolled compares arrays eight bytes per step. ReadStreams splits one source into
 * consecutive streams of given lengths in one of three ways: ConcatenatedStream.TryGetStreams,
 * ChunkStream slices of a seekable source, or a sequential read loop driven by
 * TryReadToStreamsCore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Common.Helpers
{
    public static class StreamHelper
    {
        /// <summary>
        /// 262144 bytes (256 KiB). ReadOneStream uses it, and the default bufferSize arguments
        /// below, written as 256 &lt;&lt; 10 and 1 &lt;&lt; 8 &lt;&lt; 10, evaluate to the same
        /// value.
        /// </summary>
        public static readonly int DefaultBufferSize = 256 << 10;
        /// <summary>
        /// Four times the default, 1048576 bytes (1 MiB).
        /// </summary>
        public static readonly int LargeBufferSize = DefaultBufferSize << 2;

        //------------------------------ Copy ---------------------------------

        public static void Copy( Stream source, Stream destination, int bufferSize = 256 << 10, bool autoBufferSize = true, bool seekToBegin = true )
        {
            // Rewinding and automatic sizing apply only when seekToBegin is set and the source can
            // seek. A forward-only source is copied from wherever it stands, with the bufferSize
            // given.
            if ( seekToBegin && source.CanSeek )
            {
                source.Seek(0, SeekOrigin.Begin);
                // autoBufferSize replaces the buffer size with the whole source length, capped at
                // int.MaxValue. A 5000-byte stream therefore asks for a 5000-byte buffer and can
                // be read in one pass.
                if ( autoBufferSize )
                    bufferSize = source.Length <= int.MaxValue ? (int)source.Length : int.MaxValue;
            }

            // Each read asks for bufferSize bytes rather than the rented array's length, and the
            // array goes back to the pool after the loop.
            var buffer = ArrayBuffers<byte>.Rent(bufferSize);

            int read;
            // Read returns 0 only at end of stream, so each pass writes exactly the bytes read,
            // which may be fewer than bufferSize.
            while ( (read = source.Read(buffer, 0, bufferSize)) > 0 )
                destination.Write(buffer, 0, read);

            ArrayBuffers<byte>.Return(buffer);
        }

        /// <summary>
        /// Same steps as Copy, but each read and write is awaited with the token.
        /// ConfigureAwait(false) keeps continuations off the caller's synchronization context.
        /// </summary>
        public static async ValueTask CopyAsync( Stream source, Stream destination, int bufferSize = 256 << 10, bool autoBufferSize = true, bool seekToBegin = true, CancellationToken token = default )
        {
            if ( seekToBegin && source.CanSeek )
            {
                source.Seek(0, SeekOrigin.Begin);
                if ( autoBufferSize )
                    bufferSize = source.Length <= int.MaxValue ? (int)source.Length : int.MaxValue;
            }

            var buffer = ArrayBuffers<byte>.Rent(bufferSize);

            int read;
            while ( (read = await source.ReadAsync(buffer, 0, bufferSize, token).ConfigureAwait(false)) > 0 )
                await destination.WriteAsync(buffer, 0, read, token).ConfigureAwait(false);

            ArrayBuffers<byte>.Return(buffer);
        }

        /// <summary>
        /// The copy goes into a new MemoryStream, whose position is reset after writing so the
        /// caller reads from the first byte.
        /// </summary>
        public static MemoryStream Copy( Stream source, int bufferSize = 256 << 10, bool autoBufferSize = true, bool seekToBegin = true )
        {
            var destination = new MemoryStream();
            Copy(source, destination, bufferSize, autoBufferSize, seekToBegin);
            destination.Position = 0;
            return destination;
        }

        /// <summary>
        /// Async counterpart of the MemoryStream-returning Copy; the token flows into CopyAsync.
        /// </summary>
        public static async ValueTask<MemoryStream> CopyAsync( Stream source, int bufferSize = 256 << 10, bool autoBufferSize = true, bool seekToBegin = true, CancellationToken token = default )
        {
            var destination = new MemoryStream();
            await CopyAsync(source, destination, bufferSize, autoBufferSize, seekToBegin, token).ConfigureAwait(false);
            destination.Position = 0;
            return destination;
        }

        public static MemoryStream ToMemoryStream( Stream source, int bufferSize = 256 << 10, bool autoBufferSize = true, bool seekToBegin = true )
        {
            // A MemoryStream source is returned as the same instance, not copied, so the caller
            // shares its data and position. Only seekToBegin resets that position.
            if ( source is MemoryStream memoryStream )
            {
                if ( seekToBegin )
                    memoryStream.Position = 0;
                return memoryStream;
            }

            // Any other stream goes through Copy, which produces a new, rewound MemoryStream.
            return Copy(source, bufferSize, autoBufferSize, seekToBegin);
        }

        public static ValueTask<MemoryStream> ToMemoryStreamAsync( Stream source, int bufferSize = 256 << 10, bool autoBufferSize = true, bool seekToBegin = true, CancellationToken token = default )
        {
            // The MemoryStream case finishes without awaiting, so the instance is wrapped directly
            // in a ValueTask; other streams defer to CopyAsync.
            if ( source is MemoryStream memoryStream )
            {
                if ( seekToBegin )
                    memoryStream.Position = 0;
                return new ValueTask<MemoryStream>(memoryStream);
            }
            else
            {
                return CopyAsync(source, bufferSize, autoBufferSize, seekToBegin, token);
            }
        }

        public static byte[] ToBytes( Stream source, int bufferSize = 256 << 10, bool seekToBegin = true )
        {
            // An empty seekable source returns the shared empty array. CanSeek is tested first
            // because a forward-only stream cannot report Length.
            if ( source.CanSeek && source.Length == 0 )
                return Array.Empty<byte>();

            // ToArray copies the whole MemoryStream content whatever its Position, so resetting
            // Position here changes only the caller's stream, not the result.
            if ( source is MemoryStream memoryStream )
            {
                if ( seekToBegin )
                    memoryStream.Position = 0;
            }
            else
            {
                // Other streams are read until Read returns 0: from the start when seekable and
                // seekToBegin is set, otherwise from their current position.
                if ( seekToBegin && source.CanSeek )
                    source.Seek(0, SeekOrigin.Begin);
                var buffer = ArrayBuffers<byte>.Rent(bufferSize);
                // A seekable source lets the MemoryStream start with its full capacity so it never
                // regrows; this requires Length to fit in an int.
                memoryStream = source.CanSeek ? new MemoryStream((int)source.Length) : new MemoryStream();
                using ( memoryStream )
                {
                    int read;
                    while ( (read = source.Read(buffer, 0, buffer.Length)) > 0 )
                        memoryStream.Write(buffer, 0, read);
                    ArrayBuffers<byte>.Return(buffer);
                }
            }

            // ToArray still works after the using block has disposed the temporary MemoryStream,
            // and it returns a new array of exactly the bytes written.
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Same as ToBytes but with awaited reads and writes. It takes no cancellation token.
        /// </summary>
        public static async ValueTask<byte[]> ToBytesAsync( Stream source, int bufferSize = 256 << 10, bool seekToBegin = true )
        {
            if ( source.CanSeek && source.Length == 0 )
                return Array.Empty<byte>();

            if ( source is MemoryStream memoryStream )
            {
                if ( seekToBegin )
                    memoryStream.Position = 0;
            }
            else
            {
                if ( seekToBegin && source.CanSeek )
                    source.Seek(0, SeekOrigin.Begin);
                var buffer = ArrayBuffers<byte>.Rent(bufferSize);
                memoryStream = source.CanSeek ? new MemoryStream((int)source.Length) : new MemoryStream();
                using ( memoryStream )
                {
                    int read;
                    while ( (read = await source.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0 )
                        await memoryStream.WriteAsync(buffer, 0, read).ConfigureAwait(false);

                    ArrayBuffers<byte>.Return(buffer);
                }
            }

            return memoryStream.ToArray();
        }

        /// <summary>
        /// For a MemoryStream source, the segment is the stream's own buffer rather than a copy,
        /// covering bytes 0 to Length regardless of Position. A MemoryStream built over a caller's
        /// array without exposing it makes TryGetBuffer fail, which gives a default segment.
        /// </summary>
        public static ArraySegment<byte> ToSegmentBytes( Stream source, int bufferSize = 256 << 10 )
        {
            ArraySegment<byte> segment;
            if ( source is MemoryStream stream )
                return stream.TryGetBuffer(out segment) ? segment : default;

            // Other streams are read from their current position, without rewinding, into a
            // growable MemoryStream. Its buffer is exposable, so TryGetBuffer succeeds, and the
            // returned segment keeps referencing that array after the stream is disposed.
            var buffer = ArrayBuffers<byte>.Rent(bufferSize);
            using ( stream = new MemoryStream() )
            {
                int read;
                while ( (read = source.Read(buffer, 0, buffer.Length)) > 0 )
                    stream.Write(buffer, 0, read);
                ArrayBuffers<byte>.Return(buffer);
                return stream.TryGetBuffer(out segment) ? segment : default;
            }
        }

        /// <summary>
        /// Null or empty input returns the shared empty array without calling func. Otherwise func
        /// gets a MemoryStream over the input, and the stream it returns is read back from its
        /// beginning through ToBytes. Both streams are disposed afterwards.
        /// </summary>
        public static byte[] Convert( byte[] bytes, Func<Stream, Stream> func )
        {
            if ( bytes.IsNullOrEmpty() )
                return Array.Empty<byte>();

            using ( var source = new MemoryStream(bytes) )
            using ( var destination = func(source) )
                return ToBytes(destination);
        }

        /// <summary>
        /// An empty segment returns default without calling func. Otherwise func gets a
        /// MemoryStream over just the segment's window, and ToSegmentBytes turns the stream it
        /// returns into a segment.
        /// </summary>
        public static ArraySegment<byte> Convert( ArraySegment<byte> buffer, Func<Stream, Stream> func )
        {
            if ( buffer.Count == 0 )
                return default;

            using ( var source = new MemoryStream(buffer.Array, buffer.Offset, buffer.Count) )
            using ( var destination = func(source) )
                return ToSegmentBytes(destination);
        }

        public static byte[] ConvertToBytes( ArraySegment<byte> buffer )
        {
            if ( buffer.Count == 0 )
                return Array.Empty<byte>();

            // When the segment spans as many bytes as its array, the array itself is returned
            // rather than a copy, so writes through either one are seen by the other. Otherwise
            // exactly Count bytes from Offset are copied.
            if ( buffer.Count == buffer.Array.Length )
                return buffer.Array;

            var bytes = new byte[buffer.Count];
            Buffer.BlockCopy(buffer.Array, buffer.Offset, bytes, 0, buffer.Count);
            return bytes;
        }

        /// <summary>
        /// Allocates a new array of first.Count + second.Count bytes and places first's window
        /// before second's; the inputs are left untouched.
        /// </summary>
        public static ArraySegment<byte> Combine( ArraySegment<byte> first, ArraySegment<byte> second )
        {
            var buffer = new byte[first.Count + second.Count];
            Buffer.BlockCopy(first.Array, first.Offset, buffer, 0, first.Count);
            Buffer.BlockCopy(second.Array, second.Offset, buffer, first.Count, second.Count);
            return new ArraySegment<byte>(buffer);
        }

        /// <summary>
        /// firstOffset skips that many leading bytes of first. With first.Count 10, firstOffset 3
        /// and second.Count 5, the result holds 12 bytes: first's last 7, then all of second.
        /// firstOffset must not exceed first.Count.
        /// </summary>
        public static ArraySegment<byte> Combine( ArraySegment<byte> first, ArraySegment<byte> second, int firstOffset )
        {
            var buffer = new byte[first.Count - firstOffset + second.Count];
            Buffer.BlockCopy(first.Array, first.Offset + firstOffset, buffer, 0, first.Count - firstOffset);
            Buffer.BlockCopy(second.Array, second.Offset, buffer, first.Count - firstOffset, second.Count);
            return new ArraySegment<byte>(buffer);
        }

        /// <summary>
        /// Same layout as Combine with firstOffset, but the result array comes from
        /// ArrayBuffers&lt;byte&gt;.RentCheck. Both inputs are handed to ReturnSegment only after
        /// their bytes have been copied out.
        /// </summary>
        public static ArraySegment<byte> CombineRent( ArraySegment<byte> first, ArraySegment<byte> second, int firstOffset )
        {
            var firstCount = first.Count - firstOffset;
            var total = firstCount + second.Count;
            var buffer = ArrayBuffers<byte>.RentCheck(total);

            Buffer.BlockCopy(first.Array, first.Offset + firstOffset, buffer, 0, firstCount);
            Buffer.BlockCopy(second.Array, second.Offset, buffer, firstCount, second.Count);

            ArrayBuffers<byte>.ReturnSegment(first);
            ArrayBuffers<byte>.ReturnSegment(second);

            // The segment is bounded to total because only that many bytes were written into the
            // rented array.
            return new ArraySegment<byte>(buffer, 0, total);
        }

        /// <summary>
        /// Array form of Combine: first's bytes followed by second's in a new array.
        /// </summary>
        public static byte[] Combine( byte[] first, byte[] second )
        {
            var buffer = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, buffer, 0, first.Length);
            Buffer.BlockCopy(second, 0, buffer, first.Length, second.Length);
            return buffer;
        }

        /// <summary>
        /// Array form of the firstOffset overload. first.Length 8, firstOffset 2 and second.Length
        /// 4 give 10 bytes: first[2..8), then all of second.
        /// </summary>
        public static byte[] Combine( byte[] first, byte[] second, int firstOffset )
        {
            var buffer = new byte[first.Length - firstOffset + second.Length];
            Buffer.BlockCopy(first, firstOffset, buffer, 0, first.Length - firstOffset);
            Buffer.BlockCopy(second, 0, buffer, first.Length - firstOffset, second.Length);
            return buffer;
        }

        /// <summary>
        /// Copies the first bytesRead bytes into a new array of exactly that size; bytesRead must
        /// lie between 0 and buffer.Length.
        /// </summary>
        public static byte[] Trim( byte[] buffer, int bytesRead )
        {
            var trimmed = new byte[bytesRead];
            Buffer.BlockCopy(buffer, 0, trimmed, 0, bytesRead);
            return trimmed;
        }

        /// <summary>
        /// Two references to the same array, or both null, count as equal before any null or length
        /// check.
        /// </summary>
        public static bool EqualBytesLongUnrolled( byte[] data1, byte[] data2 )
        {
            if ( data1 == data2 )
                return true;
            if ( data1 == null || data2 == null || data1.Length != data2.Length )
                return false;
            // Both-empty must return here, because fixed on an empty array yields a null pointer.
            if ( data1.Length == 0 && data2.Length == 0 )
                return true;

            unsafe
            {
                fixed ( byte* bytes1 = data1, bytes2 = data2 )
                {
                    var length = data1.Length;
                    // rem counts the bytes past the last full 128-byte block of 16 longs. For a
                    // 300-byte array, rem is 44 and e1 points at byte 256; the loop checks two
                    // blocks, and the tail loop checks bytes 299 down to 256.
                    var rem = length % (sizeof(long) * 16);
                    // Reading the pinned bytes as longs compares eight bytes per step, and both
                    // pointers advance in lockstep because the lengths are equal.
                    long* b1 = (long*)bytes1;
                    long* b2 = (long*)bytes2;
                    long* e1 = (long*)(bytes1 + length - rem);

                    while ( b1 < e1 )
                    {
                        // Sixteen comparisons per pass cut loop overhead, and || stops at the
                        // first differing long.
                        if ( *b1 != *b2
                            || b1[1] != b2[1]
                            || b1[2] != b2[2]
                            || b1[3] != b2[3]
                            || b1[4] != b2[4]
                            || b1[5] != b2[5]
                            || b1[6] != b2[6]
                            || b1[7] != b2[7]
                            || b1[8] != b2[8]
                            || b1[9] != b2[9]
                            || b1[10] != b2[10]
                            || b1[11] != b2[11]
                            || b1[12] != b2[12]
                            || b1[13] != b2[13]
                            || b1[14] != b2[14]
                            || b1[15] != b2[15] )
                            return false;

                        b1 += 16;
                        b2 += 16;
                    }

                    // Tail bytes are compared one at a time from the last byte backwards, using
                    // bounds-checked array indexing.
                    for ( int i = 0; i < rem; i++ )
                        if ( data1[length - 1 - i] != data2[length - 1 - i] )
                            return false;
                }
            }
            return true;
        }

        // ReadStreams and ReadStreamsAsync

        public static IReadOnlyList<Stream> ReadStreams( this Stream source, IReadOnlyCollection<int> lengths, int bufferSize = 1 << 8 << 10 )
        {
            // Splits source into lengths.Count consecutive streams, where each holds the next
            // number of bytes given by lengths, in the collection's enumeration order.
            if ( source == null )
                throw new ArgumentNullException(nameof(source));
            if ( lengths == null )
                throw new ArgumentNullException(nameof(lengths));

            // No lengths gives no streams. A single length skips splitting and returns the whole
            // source through ReadOneStream, whatever that length is.
            if ( lengths.Count == 0 )
                return Array.Empty<Stream>();
            if ( lengths.Count == 1 )
                return ReadOneStream(source);

            // A ConcatenatedStream's TryGetStreams result is used when it succeeds. Failing that,
            // a seekable source gets ChunkStream slices from GetChunkStreams instead of the read
            // loop below.
            if ( source is ConcatenatedStream cs && cs.TryGetStreams(lengths, out var streams1) )
                return streams1;
            if ( source.CanSeek )
                return GetChunkStreams(source, lengths);

            var buffer = ArrayBuffers<byte>.Rent(bufferSize);
            var streams = new List<Stream>(lengths.Count);

            // Leading zero lengths become Stream.Null entries, and end is set when every length is
            // zero, so no read happens. For example, lengths starting 0, 0, 4 add two Stream.Null
            // entries and stop with length 4.
            bool end = false;
            var lengthQueue = new Queue<int>(lengths);
            int length = lengthQueue.Dequeue();
            while ( length == 0 )
            {
                streams.Add(Stream.Null);
                if ( lengthQueue.Count == 0 )
                {
                    end = true;
                    break;
                }
                length = lengthQueue.Dequeue();
                if ( length > 0 )
                    break;
            }

            if ( !end )
            {
                // The first non-empty part gets a MemoryStream presized to its length;
                // TryReadToStreamsCore opens each later part as the earlier ones fill.
                var stream = new MemoryStream(length);
                streams.Add(stream);

                int bytesRead;
                // Each buffer read is split across the parts. Reading stops at end of source, or
                // when the helper returns false after the last length is satisfied.
                while ( (bytesRead = source.Read(buffer, 0, buffer.Length)) > 0 )
                    if ( !TryReadToStreamsCore(lengthQueue, streams, ref stream, ref length, buffer, bytesRead) )
                        break;
            }

            // ReturnStreams gives back the buffer, checks that there is one stream per length and
            // rewinds them.
            return ReturnStreams(streams, lengths, buffer);
        }

        /// <summary>
        /// Async twin of the int ReadStreams, with the read loop awaited and the token passed to
        /// ReadAsync. The single-length and chunk paths still run synchronously.
        /// </summary>
        public static async Task<IReadOnlyList<Stream>> ReadStreamsAsync( this Stream source, IReadOnlyCollection<int> lengths, int bufferSize = 1 << 8 << 10, CancellationToken token = default )
        {
            if ( source == null )
                throw new ArgumentNullException(nameof(source));
            if ( lengths == null )
                throw new ArgumentNullException(nameof(lengths));

            if ( lengths.Count == 0 )
                return Array.Empty<Stream>();
            if ( lengths.Count == 1 )
                return ReadOneStream(source);

            if ( source is ConcatenatedStream cs && cs.TryGetStreams(lengths, out var streams1) )
                return streams1;
            if ( source.CanSeek )
                return GetChunkStreams(source, lengths);

            var buffer = ArrayBuffers<byte>.Rent(bufferSize);
            var streams = new List<Stream>(lengths.Count);

            bool end = false;
            var lengthQueue = new Queue<int>(lengths);
            int length = lengthQueue.Dequeue();
            while ( length == 0 )
            {
                streams.Add(Stream.Null);
                if ( lengthQueue.Count == 0 )
                {
                    end = true;
                    break;
                }
                length = lengthQueue.Dequeue();
                if ( length > 0 )
                    break;
            }

            if ( !end )
            {
                var stream = new MemoryStream(length);
                streams.Add(stream);

                int bytesRead;
                while ( (bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0 )
                    if ( !TryReadToStreamsCore(lengthQueue, streams, ref stream, ref length, buffer, bytesRead) )
                        break;
            }

            return ReturnStreams(streams, lengths, buffer);
        }

        /// <summary>
        /// Same flow for long lengths, except that parts are created with
        /// ConcatenatedStream.Create(length) instead of a MemoryStream, whose capacity argument is
        /// an int.
        /// </summary>
        public static IReadOnlyList<Stream> ReadStreams( this Stream source, IReadOnlyCollection<long> lengths, int bufferSize = 1 << 8 << 10 )
        {
            if ( source == null )
                throw new ArgumentNullException(nameof(source));
            if ( lengths == null )
                throw new ArgumentNullException(nameof(lengths));

            if ( lengths.Count == 0 )
                return Array.Empty<Stream>();
            if ( lengths.Count == 1 )
                return ReadOneStream(source);

            if ( source is ConcatenatedStream cs && cs.TryGetStreams(lengths, out var streams1) )
                return streams1;
            if ( source.CanSeek )
                return GetChunkStreams(source, lengths);

            var buffer = ArrayBuffers<byte>.Rent(bufferSize);
            var streams = new List<Stream>(lengths.Count);

            bool end = false;
            var lengthQueue = new Queue<long>(lengths);
            long length = lengthQueue.Dequeue();
            while ( length == 0 )
            {
                streams.Add(Stream.Null);
                if ( lengthQueue.Count == 0 )
                {
                    end = true;
                    break;
                }
                length = lengthQueue.Dequeue();
                if ( length > 0 )
                    break;
            }

            if ( !end )
            {
                var stream = ConcatenatedStream.Create(length);
                streams.Add(stream);

                int bytesRead;
                while ( (bytesRead = source.Read(buffer, 0, buffer.Length)) > 0 )
                    if ( !TryReadToStreamsCore(lengthQueue, streams, ref stream, ref length, buffer, bytesRead) )
                        break;
            }

            return ReturnStreams(streams, lengths, buffer);
        }

        /// <summary>
        /// Async twin of the long ReadStreams; only the read loop awaits, with the token passed to
        /// ReadAsync.
        /// </summary>
        public static async Task<IReadOnlyList<Stream>> ReadStreamsAsync( this Stream source, IReadOnlyCollection<long> lengths, int bufferSize = 1 << 8 << 10, CancellationToken token = default )
        {
            if ( source == null )
                throw new ArgumentNullException(nameof(source));
            if ( lengths == null )
                throw new ArgumentNullException(nameof(lengths));

            if ( lengths.Count == 0 )
                return Array.Empty<Stream>();
            if ( lengths.Count == 1 )
                return ReadOneStream(source);

            if ( source is ConcatenatedStream cs && cs.TryGetStreams(lengths, out var streams1) )
                return streams1;
            if ( source.CanSeek )
                return GetChunkStreams(source, lengths);

            var buffer = ArrayBuffers<byte>.Rent(bufferSize);
            var streams = new List<Stream>(lengths.Count);

            bool end = false;
            var lengthQueue = new Queue<long>(lengths);
            long length = lengthQueue.Dequeue();
            while ( length == 0 )
            {
                streams.Add(Stream.Null);
                if ( lengthQueue.Count == 0 )
                {
                    end = true;
                    break;
                }
                length = lengthQueue.Dequeue();
                if ( length > 0 )
                    break;
            }

            if ( !end )
            {
                var stream = ConcatenatedStream.Create(length);
                streams.Add(stream);

                int bytesRead;
                while ( (bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0 )
                    if ( !TryReadToStreamsCore(lengthQueue, streams, ref stream, ref length, buffer, bytesRead) )
                        break;
            }

            return ReturnStreams(streams, lengths, buffer);
        }

        /// <summary>
        /// Spreads one read of bytesRead bytes from buffer over the current part and the parts
        /// after it. length holds the bytes still owed to stream, and both are updated through ref
        /// for the next call. Returns false once every length is satisfied, telling the caller to
        /// stop reading.
        /// </summary>
        private static bool TryReadToStreamsCore( Queue<int> lengthQueue, List<Stream> streams, ref MemoryStream stream, ref int length, byte[] buffer, int bytesRead )
        {
            // The read overruns the current part. With lengths [3, 5] and a 6-byte read, 3 bytes
            // complete the first part and stream becomes null. The next pass opens the 5-byte
            // part, writes the other 3 bytes, leaves length 2 and returns true.
            if ( bytesRead > length )
            {
                int bufferOffset = 0;
                // The loop keeps running at bytesRead 0. So when a part ends exactly at the read's
                // end, the next part is still opened with a zero-byte write, or false is returned
                // if none is left.
                while ( bytesRead >= 0 )
                {
                    // stream is null after a part has been completed within this read. Zero
                    // lengths met while opening the next part become Stream.Null, and true is
                    // returned if the queue runs out on them.
                    if ( stream == null )
                    {
                        if ( lengthQueue.Count > 0 )
                        {
                            length = lengthQueue.Dequeue();
                            while ( length == 0 )
                            {
                                streams.Add(Stream.Null);
                                if ( lengthQueue.Count == 0 )
                                    return true;
                                length = lengthQueue.Dequeue();
                                if ( length > 0 )
                                    break;
                            }
                            stream = new MemoryStream(length);
                            streams.Add(stream);
                        }
                        else
                        {
                            return false;
                        }
                    }

                    var needToRead = length;
                    bool needToReadEnded = false;

                    // The part needs more than the read has left, so the remainder is written, the
                    // shortfall is kept in length, and true is returned to wait for the next read.
                    if ( needToRead > bytesRead )
                    {
                        needToRead = bytesRead;
                        length = length - needToRead;
                        needToReadEnded = true;
                    }

                    stream.Write(buffer, bufferOffset, needToRead);

                    if ( needToReadEnded )
                        return true;

                    bufferOffset += needToRead;
                    bytesRead -= needToRead;
                    // Clearing stream makes the next pass open the following part.
                    stream = null;
                }
            }
            else // bytesRead <= length
            {
                // The whole read fits in the current part. If it fills the part exactly, the next
                // part is opened at once: a 3-byte read into a 3-byte part opens the 5-byte part
                // with length 5.
                length = length - bytesRead;
                stream.Write(buffer, 0, bytesRead);

                if ( length == 0 )
                {
                    if ( lengthQueue.Count > 0 )
                    {
                        length = lengthQueue.Dequeue();
                        while ( length == 0 )
                        {
                            streams.Add(Stream.Null);
                            if ( lengthQueue.Count == 0 )
                                return true;
                            length = lengthQueue.Dequeue();
                            if ( length > 0 )
                                break;
                        }
                        stream = new MemoryStream(length);
                        streams.Add(stream);
                    }
                    else
                    {
                        // No lengths remain, so false tells the caller that further data is not
                        // wanted.
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same algorithm for long lengths, with parts created by ConcatenatedStream.Create.
        /// </summary>
        private static bool TryReadToStreamsCore( Queue<long> lengthQueue, List<Stream> streams, ref Stream stream, ref long length, byte[] buffer, int bytesRead )
        {
            if ( bytesRead > length )
            {
                int bufferOffset = 0;
                while ( bytesRead >= 0 )
                {
                    if ( stream == null )
                    {
                        if ( lengthQueue.Count > 0 )
                        {
                            length = lengthQueue.Dequeue();
                            while ( length == 0 )
                            {
                                streams.Add(Stream.Null);
                                if ( lengthQueue.Count == 0 )
                                    return true;
                                length = lengthQueue.Dequeue();
                                if ( length > 0 )
                                    break;
                            }
                            stream = ConcatenatedStream.Create(length);
                            streams.Add(stream);
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // The cast keeps its value only when length is at most bytesRead, which fits
                    // in an int. Larger lengths are replaced by bytesRead just below.
                    int needToRead = (int)length;
                    bool needToReadEnded = false;

                    if ( length > bytesRead )
                    {
                        needToRead = bytesRead;
                        length = length - needToRead;
                        needToReadEnded = true;
                    }

                    stream.Write(buffer, bufferOffset, needToRead);

                    if ( needToReadEnded )
                        return true;

                    bufferOffset += needToRead;
                    bytesRead -= needToRead;
                    stream = null;
                }
            }
            else // bytesRead <= length
            {
                length = length - bytesRead;
                stream.Write(buffer, 0, bytesRead);

                if ( length == 0 )
                {
                    if ( lengthQueue.Count > 0 )
                    {
                        length = lengthQueue.Dequeue();
                        while ( length == 0 )
                        {
                            streams.Add(Stream.Null);
                            if ( lengthQueue.Count == 0 )
                                return true;
                            length = lengthQueue.Dequeue();
                            if ( length > 0 )
                                break;
                        }
                        stream = ConcatenatedStream.Create(length);
                        streams.Add(stream);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The pooled buffer is returned before the count check, so it goes back even when the
        /// check throws. A part count that differs from lengths.Count, as when the source ends
        /// before later parts were opened, throws InvalidOperationException.
        /// </summary>
        private static List<Stream> ReturnStreams<T>( List<Stream> streams, IReadOnlyCollection<T> lengths, byte[] buffer )
        {
            ArrayBuffers<byte>.Return(buffer);
            if ( streams.Count != lengths.Count )
                throw new InvalidOperationException(nameof(lengths));
            // Every part, including Stream.Null, is rewound so callers read it from its first
            // byte.
            foreach ( var stream in streams )
                stream.Seek(0, SeekOrigin.Begin);
            return streams;
        }

        /// <summary>
        /// Slices start at the source's current position, not at 0. Non-positive lengths become
        /// Stream.Null and do not advance the offset: position 100 with lengths [10, 0, 5] yields a
        /// 10-byte slice at 100 and a 5-byte slice at 110.
        /// </summary>
        private static Stream[] GetChunkStreams( Stream source, IReadOnlyCollection<int> lengths )
        {
            var streams = new Stream[lengths.Count];
            long offset = source.Position;
            int i = 0;
            foreach ( int length in lengths )
            {
                streams[i++] = length <= 0 ? Stream.Null : new ChunkStream(source, offset, length);
                if ( length > 0 )
                    offset += length;
            }
            return streams;
        }

        /// <summary>
        /// long overload with the same offset rules.
        /// </summary>
        private static Stream[] GetChunkStreams( Stream source, IReadOnlyCollection<long> lengths )
        {
            var streams = new Stream[lengths.Count];
            long offset = source.Position;
            int i = 0;
            foreach ( long length in lengths )
            {
                streams[i++] = length <= 0 ? Stream.Null : new ChunkStream(source, offset, length);
                if ( length > 0 )
                    offset += length;
            }
            return streams;
        }

        /// <summary>
        /// A seekable source is returned as it is, at its current position and not rewound, because
        /// this path bypasses ReturnStreams.
        /// </summary>
        private static Stream[] ReadOneStream( Stream source )
        {
            if ( source.CanSeek ) // все остальное сложнее
                return new[] { source };

            // A forward-only source is drained into a ConcatenatedStream with DefaultBufferSize.
            // Copy cannot rewind or resize the buffer for a source that cannot seek, and the
            // result of Optimize is what gets returned.
            var cs = new ConcatenatedStream();
            Copy(source, cs, DefaultBufferSize);
            return new[] { (Stream)cs.Optimize() };
        }

        //-------------------------------------------------------------

        public static void SaveToFile( string filePath, Stream stream )
        {
            // FileMode.Create replaces any existing file. stream is copied from its current
            // position rather than rewound, and Flush runs before disposal.
            using ( var dest = new FileStream(filePath, FileMode.Create, FileAccess.Write) )
            {
                stream.CopyTo(dest);
                dest.Flush();
            }
        }

        public static FileStream Open( string filePath )
        {
            // Opens an existing file for reading while letting others read it too; FileMode.Open
            // throws when the file does not exist.
            return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
