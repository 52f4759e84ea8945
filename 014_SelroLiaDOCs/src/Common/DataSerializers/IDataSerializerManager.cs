/*
 * Serializes and deserializes T with one DataSerializerAlgorithm through delegates for byte
 * arrays, array segments and streams, and sets up WCF service endpoints; it also inherits
 * Prepare<T>.
 */
using System;
using System.IO;
using System.ServiceModel.Description;

namespace SelroLia.DOCs.Common.DataSerializers
{
    public interface IDataSerializerManager : IDataSerializerPrepareManager
	{
        DataSerializerAlgorithm Algorithm { get; }

        Func<T, byte[]> GetSerializer<T>();
        
        Func<byte[], T> GetDeserializer<T>();

        Func<T, ArraySegment<byte>> GetSegmentSerializer<T>();

        Func<ArraySegment<byte>, T> GetSegmentDeserializer<T>();

        Action<Stream, T> GetStreamSerializer<T>();

        Func<Stream, T> GetStreamDeserializer<T>();

        void ConfigureEndpoint(ServiceEndpoint endpoint);
    }
}
