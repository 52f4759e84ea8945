/*
 * Joins several streams into one readable stream and appends written bytes to memory buffers of at
 * most 1 GiB that it creates itself. _parts holds every piece in order, _current the index of the
 * piece being read and _position the overall position. Read walks through the parts, Seek
 * recomputes both indexes and Write always extends the end. Disposing the stream disposes every
 * part, including the ones passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelroLia.DOCs.Common.Helpers
{
    /// <summary>
    /// One stream made of several parts read one after the other. Written bytes are appended
    /// at the end in memory buffers, so data larger than one MemoryStream can hold still fits.
    /// Seeking and Length work when every part can seek.
    /// </summary>
    public class ConcatenatedStream : Stream
    {
        /// <summary>
        /// 1 &lt;&lt; 30 bytes, 1 GiB: the largest size of one internal buffer, and the limit up to
        /// which Create(long) returns a plain MemoryStream.
        /// </summary>
        private const int MaxChunkSize = 1 << 30;

        private readonly List<Stream> _parts = new List<Stream>();
        /// <summary>
        /// Size hint used only to size new write buffers; zero when not given.
        /// </summary>
        private readonly long _capacity;
        private int _current;
        private long _position;

        public ConcatenatedStream()
        {
        }

        public ConcatenatedStream( long capacity )
        {
            _capacity = capacity;
        }

        public ConcatenatedStream( IEnumerable<Stream> streams )
        {
            foreach ( var stream in streams )
                Add(stream);
        }

        /// <summary>
        /// A stream for the given number of bytes: one MemoryStream while it fits, else a
        /// ConcatenatedStream.
        /// </summary>
        public static MemoryStream Create( int capacity )
        {
            return new MemoryStream(Math.Max(capacity, 0));
        }

        public static Stream Create( long capacity )
        {
            // Negative sizes become 0. Anything above 1 GiB becomes a ConcatenatedStream, so the
            // data is split over several buffers.
            return capacity <= MaxChunkSize ? (Stream)new MemoryStream((int)Math.Max(capacity, 0)) : new ConcatenatedStream(capacity);
        }

        public void Add( Stream stream )
        {
            if ( stream == null )
                throw new ArgumentNullException(nameof(stream));
            _parts.Add(stream);
        }

        public IReadOnlyList<Stream> Streams => _parts;

        /// <summary>
        /// The stream itself, or its only part, rewound, when there is just one.
        /// </summary>
        public Stream Optimize()
        {
            // The returned part is still in _parts, so disposing this stream disposes it as well.
            if ( _parts.Count == 1 && _parts[0].CanSeek )
            {
                _parts[0].Position = 0;
                return _parts[0];
            }

            if ( CanSeek )
                Position = 0;
            return this;
        }

        public bool TryGetBufferStream( out MemoryStream bufferStream )
        {
            // Also true for a single internal write buffer, which derives from MemoryStream.
            bufferStream = _parts.Count == 1 ? _parts[0] as MemoryStream : null;
            if ( bufferStream == null )
                return false;

            bufferStream.Position = 0;
            return true;
        }

        public bool TryGetStreams( IReadOnlyCollection<int> lengths, out IReadOnlyList<Stream> streams )
        {
            return TryGetStreams(lengths.Select(l => (long)l).ToList(), out streams);
        }

        /// <summary>
        /// Hands out the parts themselves when their lengths are exactly the lengths asked for.
        /// </summary>
        public bool TryGetStreams( IReadOnlyCollection<long> lengths, out IReadOnlyList<Stream> streams )
        {
            streams = null;
            // Lengths are matched in order: parts of 10 and 20 bytes match [10, 20] but not [20,
            // 10].
            if ( lengths.Count != _parts.Count || !_parts.All(p => p.CanSeek) )
                return false;

            int i = 0;
            foreach ( var length in lengths )
            {
                if ( _parts[i++].Length != length )
                    return false;
            }

            foreach ( var part in _parts )
                part.Position = 0;
            streams = _parts.ToArray();
            return true;
        }

        public override bool CanRead => true;

        /// <summary>
        /// True for an empty list, since All over no parts is true.
        /// </summary>
        public override bool CanSeek => _parts.All(p => p.CanSeek);

        public override bool CanWrite => true;

        public override long Length
        {
            get
            {
                if ( !CanSeek )
                    throw new NotSupportedException();
                return _parts.Sum(p => p.Length);
            }
        }

        public override long Position
        {
            get => _position;
            set => Seek(value, SeekOrigin.Begin);
        }

        public override int Read( byte[] buffer, int offset, int count )
        {
            int total = 0;
            while ( count > 0 && _current < _parts.Count )
            {
                // A short read stays on the same part. Only a zero read moves on, rewinding the
                // next part when it can seek.
                int read = _parts[_current].Read(buffer, offset, count);
                if ( read == 0 )
                {
                    _current++;
                    if ( _current < _parts.Count && _parts[_current].CanSeek )
                        _parts[_current].Position = 0;
                    continue;
                }

                total += read;
                offset += read;
                count -= read;
                _position += read;
            }

            return total;
        }

        public override void Write( byte[] buffer, int offset, int count )
        {
            // Bytes are always appended after the last part.
            while ( count > 0 )
            {
                // Only buffers this stream created are extended. A caller's stream added last gets
                // a new buffer after it, so it is never written to.
                var tail = _parts.Count > 0 ? _parts[_parts.Count - 1] as OwnBuffer : null;
                if ( tail == null || tail.Length >= MaxChunkSize )
                {
                    // New buffer capacity is what remains of the capacity hint, at least count and
                    // at most 1 GiB. With no hint, a 100-byte write gives 100; with a 3 GiB hint,
                    // it gives 1 GiB.
                    long left = _capacity - _parts.Sum(p => p.CanSeek ? p.Length : 0);
                    tail = new OwnBuffer((int)Math.Min(Math.Max(left, count), MaxChunkSize));
                    _parts.Add(tail);
                }

                int chunk = (int)Math.Min(count, MaxChunkSize - tail.Length);
                // Writing starts at the buffer's end even after a Seek moved its position.
                tail.Position = tail.Length;
                tail.Write(buffer, offset, chunk);
                offset += chunk;
                count -= chunk;
                _position += chunk;
            }

            // Later reads start from the last part, whose position now sits at its end.
            _current = _parts.Count - 1;
        }

        public override long Seek( long offset, SeekOrigin origin )
        {
            if ( !CanSeek )
                throw new NotSupportedException();

            long target = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? _position + offset : Length + offset;
            if ( target < 0 )
                throw new IOException("Attempt to seek before the beginning of the stream.");

            long start = 0;
            // Starts past the end so that, with no parts, Read finds nothing.
            _current = _parts.Count;
            for ( int i = 0; i < _parts.Count; i++ )
            {
                long length = _parts[i].Length;
                // With parts of 10 and 20 bytes, target 15 picks the second part at 5. Target 40
                // stops on the last part at its end, 20, while _position still records 40.
                if ( target < start + length || i == _parts.Count - 1 )
                {
                    _current = i;
                    _parts[i].Position = Math.Min(target - start, length);
                    break;
                }
                start += length;
            }

            _position = target;
            return target;
        }

        public override void SetLength( long value )
        {
            throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                // Parts passed in by callers are disposed too.
                foreach ( var part in _parts )
                    part.Dispose();
                _parts.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Marker type that lets Write tell its own buffers from caller streams.
        /// </summary>
        private sealed class OwnBuffer : MemoryStream
        {
            public OwnBuffer( int capacity ) : base(capacity)
            {
            }
        }
    }
}
