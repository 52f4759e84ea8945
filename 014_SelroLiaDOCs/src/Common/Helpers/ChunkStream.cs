/*
 * Presents a fixed slice of a shared seekable stream as a read-only stream whose positions count
 * from the slice's start. Only the slice's own position is kept between calls. Each Read rebuilds
 * the source position from _offset and _position, so other users may move the source between
 * reads. Dispose is not overridden.
 */
using System;
using System.IO;

namespace SelroLia.DOCs.Common.Helpers
{
    /// <summary>
    /// Read-only window of a seekable stream: length bytes starting at offset. The source is
    /// shared, so each read positions it first; disposing the window leaves the source open.
    /// </summary>
    public class ChunkStream : Stream
    {
        private readonly Stream _source;
        private readonly long _offset;
        private readonly long _length;
        private long _position;

        public ChunkStream( Stream source, long offset, long length )
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
            _offset = offset;
            _length = length;
        }

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => false;

        public override long Length => _length;

        public override long Position
        {
            get => _position;
            // Clamped to 0..length, so a Seek past either end stops at that end instead of
            // failing.
            set => _position = Math.Max(0, Math.Min(value, _length));
        }

        public override int Read( byte[] buffer, int offset, int count )
        {
            long left = _length - _position;
            if ( left <= 0 )
                return 0;

            _source.Position = _offset + _position;
            // With offset 100, length 50 and position 20, the source moves to 120 and at most 30
            // bytes are read.
            int read = _source.Read(buffer, offset, (int)Math.Min(count, left));
            _position += read;
            return read;
        }

        public override long Seek( long offset, SeekOrigin origin )
        {
            Position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? _position + offset : _length + offset;
            return _position;
        }

        public override void SetLength( long value ) => throw new NotSupportedException();

        public override void Write( byte[] buffer, int offset, int count ) => throw new NotSupportedException();

        public override void Flush()
        {
        }
    }
}
