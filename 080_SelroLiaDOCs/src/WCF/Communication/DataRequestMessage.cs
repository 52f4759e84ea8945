/*
 * Request message carrying an id, an optional timeout and a serialized payload, all as SOAP
 * headers. Create serializes on the client with the client's configured serializer, while GetData
 * deserializes with the algorithm of the current WCF operation's encoder.
 */
using System;
using System.ServiceModel;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Communication
{
	[MessageContract]
	public class DataRequestMessage
	{
		[MessageHeader]
		public Guid RequestId { get; set; }

		[MessageHeader]
		public TimeSpan? Timeout { get; set; }

		[MessageHeader]
		public Byte[] Data { get; set; }

		internal static DataRequestMessage Create<TData>(Guid requestId, TimeSpan? timeout, TData data, ServiceClient client) =>
			new DataRequestMessage
			{
				RequestId = requestId,
				Timeout = timeout,
				Data = WcfMessages.Serialize(data, client.Settings.DataSerializer),
			};

		public TData GetData<TData>() => WcfMessages.Deserialize<TData>(Data);

		public DataRequestMessage() { }
	}
}
