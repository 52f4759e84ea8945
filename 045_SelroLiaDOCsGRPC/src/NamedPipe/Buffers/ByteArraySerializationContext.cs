/*
 * Stores a marshaller's output as an ArraySegment in Buffer, whichever way the serializer
 * completes: a whole array, a segment, or bytes written through GetBufferWriter.
 */
using System;
using System.Buffers;
using Grpc.Core;
using SelroLia.DOCs.GRPC.Communication.Buffers;

namespace SelroLia.DOCs.GRPC.NamedPipe.Buffers
{
    internal sealed class ByteArraySerializationContext : SerializationContext, ISegmentSerializationContext
    {
        private ByteArrayBufferWriter _bufferWriter;

        public ArraySegment<byte> Buffer { get; private set; }

        /// <summary>
        /// Created on first request and reused afterwards.
        /// </summary>
        public override IBufferWriter<byte> GetBufferWriter() => 
		    _bufferWriter ?? (_bufferWriter = new ByteArrayBufferWriter());

	    public override void Complete(byte[] payload)
	    {
		    Buffer = new ArraySegment<byte>(payload);
	    }

	    public void Complete(ArraySegment<byte> buffer)
        {
            Buffer = buffer;
        }

        public override void Complete()
        {
            // Reads the writer's result, so GetBufferWriter must have been called first.
            Buffer = _bufferWriter.Buffer;
        }
	}
}
