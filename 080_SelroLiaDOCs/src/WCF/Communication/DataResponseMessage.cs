/*
 * Response message with a serialized payload header. Create serializes with whatever algorithm the
 * caller passes, and GetData deserializes with the serializer configured on the given client, so
 * the two must match for the payload to round-trip.
 */
using System;
using System.ServiceModel;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Communication
{
	[MessageContract]
	public class DataResponseMessage
	{
		[MessageHeader]
		public Byte[] Data { get; set; }

		public static DataResponseMessage Create<TData>(TData data, DataSerializerAlgorithm dataSerializer) =>
			new DataResponseMessage
			{
				Data = WcfMessages.Serialize(data, dataSerializer)
			};

		public TData GetData<TData>(ServiceClient client) => WcfMessages.Deserialize<TData>(Data, client.Settings.DataSerializer);

		public DataResponseMessage() { }
	}
}
