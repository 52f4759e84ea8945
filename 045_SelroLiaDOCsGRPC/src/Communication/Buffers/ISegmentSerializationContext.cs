/*
 * Receives the finished byte segment once a serializer has written a message.
 */
namespace SelroLia.DOCs.GRPC.Communication.Buffers;

using System;

internal interface ISegmentSerializationContext
{
    void Complete(ArraySegment<byte> buffer);
}
