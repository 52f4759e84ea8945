/*
 * Request message that sends a raw stream as the only body member, with the id and the timeout in
 * headers. A null stream becomes an empty MemoryStream, and Dispose closes whichever stream the
 * message holds.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace SelroLia.DOCs.WCF.Communication
{
	[MessageContract]
	public class StreamRequestMessage : IDisposable
	{
		[MessageHeader]
		public Guid RequestId { get; set; }

		[MessageHeader]
		public TimeSpan? Timeout { get; set; }

		[MessageBodyMember(Order = 1)]
		public Stream Stream { get; set; }

		public StreamRequestMessage() { }

		public StreamRequestMessage(Guid requestId, TimeSpan? timeout, Stream stream)
		{
			RequestId = requestId;
			Timeout = timeout;
			Stream = stream ?? new MemoryStream();
		}

		public void Dispose()
		{
			Stream?.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
