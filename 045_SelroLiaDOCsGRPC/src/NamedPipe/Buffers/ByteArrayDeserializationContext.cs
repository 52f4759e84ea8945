/*
 * Lets a gRPC marshaller read a received payload held in an ArraySegment.
 * SerializationHelpers.Deserialize creates one per message.
 */
using System;
using System.Buffers;
using Grpc.Core;
using SelroLia.DOCs.GRPC.Communication.Buffers;

namespace SelroLia.DOCs.GRPC.NamedPipe.Buffers
{
    internal sealed class ByteArrayDeserializationContext : DeserializationContext, ISegmentDeserializationContext
    {
        private readonly ArraySegment<byte> _buffer;

	    public ByteArrayDeserializationContext(ArraySegment<byte> buffer)
        {
            _buffer = buffer;
        }

        public override int PayloadLength => _buffer.Count;

	    public override byte[] PayloadAsNewBuffer()
        {
            var buffer = new byte[_buffer.Count];
            // Copying starts at the segment's Offset, so only its own Count bytes are taken from a
            // larger array.
            Buffer.BlockCopy(_buffer.Array, _buffer.Offset, buffer, 0, _buffer.Count);
            return buffer;
        }

        public override ReadOnlySequence<byte> PayloadAsReadOnlySequence()
        {
		    // Wraps the same memory in a single-segment sequence, with no copy.
		    return new ReadOnlySequence<byte>(_buffer);
        }

	    public ArraySegment<byte> GetBuffer() => _buffer;
	}
}
