/*
 * Receives the bytes a marshaller writes for ByteArraySerializationContext: memory is requested,
 * filled, then advanced, and Buffer exposes the written part.
 */
using System;
using System.Buffers;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.GRPC.NamedPipe.Buffers
{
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
            // Hints of 512 or more rent from ArrayBuffers. Smaller hints allocate exactly sizeHint
            // bytes.
            _buffer = sizeHint >= SMALL_LENGTH ? ArrayBuffers<byte>.Rent(sizeHint) : new byte[sizeHint];

			return _buffer.AsMemory();
        }

        public Span<byte> GetSpan(int sizeHint = 0)
        {
            _buffer = sizeHint >= SMALL_LENGTH ? ArrayBuffers<byte>.Rent(sizeHint) : new byte[sizeHint];

			return _buffer.AsSpan();
        }

	    /// <summary>
	    /// With a 1024-byte array and 600 advanced, this yields offset 0 and count 600.
	    /// </summary>
	    public ArraySegment<byte> Buffer => _buffer.Length != _count
		    ? new ArraySegment<byte>(_buffer, 0, _count) : new ArraySegment<byte>(_buffer);
	}
}
