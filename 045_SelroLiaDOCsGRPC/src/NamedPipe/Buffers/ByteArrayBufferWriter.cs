using System;
using System.Buffers;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.GRPC.NamedPipe.Buffers
{
	/// <summary>
	/// Gives a marshaller one contiguous array. Buffer exposes the written bytes.
	/// </summary>
	internal sealed class ByteArrayBufferWriter : IBufferWriter<byte>
	{
		private const int SMALL_LENGTH = 512;

		private int _count;
        private byte[] _buffer;

        public void Advance(int count)
		{
			_count += count;
		}

        public Memory<byte> GetMemory(int sizeHint = 0)
        {
            EnsureCapacity(sizeHint);

			return _buffer.AsMemory(_count);
        }

        public Span<byte> GetSpan(int sizeHint = 0)
        {
            EnsureCapacity(sizeHint);

			return _buffer.AsSpan(_count);
        }

        private void EnsureCapacity(int sizeHint)
        {
            if (sizeHint <= 0)
                sizeHint = SMALL_LENGTH;

            int needed = _count + sizeHint;
            if (_buffer != null && _buffer.Length >= needed)
                return;

            // Requests of 512 bytes or more go to ArrayBuffers; smaller ones get a fresh array.
            // Bytes already written are copied into the new array, so Buffer sees them all.
            var newBuffer = needed >= SMALL_LENGTH ? ArrayBuffers<byte>.Rent(needed) : new byte[needed];
            if (_buffer != null && _count > 0)
                Array.Copy(_buffer, newBuffer, _count);
            _buffer = newBuffer;
        }

	    /// <summary>
	    /// The array can be longer than the bytes written, so the segment is cut to the advanced
	    /// count. For example, a 1024-byte array with 700 bytes advanced gives a segment of 0..700.
	    /// </summary>
	    public ArraySegment<byte> Buffer => _buffer.Length != _count
		    ? new ArraySegment<byte>(_buffer, 0, _count) : new ArraySegment<byte>(_buffer);
	}
}
