/*
 * Response message with a serialized payload header and a stream body, built inside a service
 * operation from a Message<TData>. Create serializes with the current operation's encoder
 * algorithm, and GetData reads the payload back with the client's configured serializer.
 */
using System;
using System.IO;
using System.ServiceModel;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Communication
{
	[MessageContract]
	public class DataStreamResponseMessage : IDisposable
	{
		[MessageHeader]
		public Byte[] Data { get; set; }

		[MessageBodyMember(Order = 1)]
		public Stream Stream { get; set; }

		public static DataStreamResponseMessage Create<TData>(Message<TData> message)
		{
			Byte[] data = null;
			Stream stream = null;
			// With a null message, Data stays null and the body falls back to an empty
			// MemoryStream.
			if (message != null)
			{
				data = WcfMessages.Serialize(message.GetData());
				stream = message.Stream;
			}

			return new DataStreamResponseMessage
			{
				Data = data,
				Stream = stream ?? new MemoryStream()
			};
		}

		public TData GetData<TData>(ServiceClient client) => WcfMessages.Deserialize<TData>(Data, client.Settings.DataSerializer);

		public DataStreamResponseMessage() { }

		public void Dispose()
		{
			Stream?.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
