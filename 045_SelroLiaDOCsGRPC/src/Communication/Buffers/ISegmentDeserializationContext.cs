/*
 * Gives a deserializer the byte segment that holds an incoming message.
 */
namespace SelroLia.DOCs.GRPC.Communication.Buffers;

using System;

internal interface ISegmentDeserializationContext
{
    ArraySegment<byte> GetBuffer();
}
