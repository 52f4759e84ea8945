/*
 * Request message with the id, the timeout and a serialized payload in headers and a raw stream as
 * the only body member, since WCF streaming allows a single Stream in the body. The payload is
 * handled as in DataRequestMessage: the client's settings on Create, and the operation's encoder
 * algorithm on GetData.
 */
using System;
using System.IO;
using System.ServiceModel;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Communication
{
	[MessageContract]
	public class DataStreamRequestMessage : IDisposable
	{
		[MessageHeader]
		public Guid RequestId { get; set; }

		[MessageHeader]
		public TimeSpan? Timeout { get; set; }

		[MessageHeader]
		public Byte[] Data { get; set; }

		[MessageBodyMember(Order = 1)]
		public Stream Stream { get; set; }

		/// <summary>
		/// A null stream is replaced with an empty MemoryStream, so the body member is never null.
		/// </summary>
		internal static DataStreamRequestMessage Create<TData>(
			Guid requestId, TimeSpan? timeout, TData data, Stream stream, ServiceClient client) =>
			new DataStreamRequestMessage
			{
				RequestId = requestId,
				Timeout = timeout,
				Data = WcfMessages.Serialize(data, client.Settings.DataSerializer),
				Stream = stream ?? new MemoryStream()
			};

		public TData GetData<TData>() => WcfMessages.Deserialize<TData>(Data);

		public DataStreamRequestMessage() { }

		/// <summary>
		/// Disposing the message closes its stream, including one handed to Create.
		/// </summary>
		public void Dispose()
		{
			Stream?.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
