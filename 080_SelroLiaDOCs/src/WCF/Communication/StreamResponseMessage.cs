/*
 * Response message whose only content is a stream body. A null stream is replaced by an empty
 * MemoryStream, and disposing the message closes it.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace SelroLia.DOCs.WCF.Communication
{
	[MessageContract]
	public class StreamResponseMessage : IDisposable
	{
		[MessageBodyMember(Order = 1)]
		public Stream Stream { get; set; }

		public StreamResponseMessage() { }

		public StreamResponseMessage(Stream stream)
		{
			Stream = stream ?? new MemoryStream();
		}

		public void Dispose()
		{
			Stream?.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
