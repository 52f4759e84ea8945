/*
 * Runs a gRPC Marshaller against the byte-array contexts to turn a message into an ArraySegment
 * and back.
 */
using System;
using System.Buffers;
using Grpc.Core;

namespace SelroLia.DOCs.GRPC.NamedPipe.Buffers
{
    internal static class SerializationHelpers
    {
        public static ArraySegment<byte> Serialize<T>(Marshaller<T> marshaller, T message)
        {
            var context = new ByteArraySerializationContext();
            // Buffer is set only when the serializer calls one of the context's Complete
            // overloads.
            marshaller.ContextualSerializer(message, context);
            return context.Buffer;
        }
        public static T Deserialize<T>(Marshaller<T> marshaller, ArraySegment<byte> buffer)
        {
            var context = new ByteArrayDeserializationContext(buffer);
            return marshaller.ContextualDeserializer(context);
        }
    }
}
