/*
 * Request message for operations without a payload; it carries only the request id and the
 * optional timeout as SOAP headers.
 */
using System;
using System.ServiceModel;

namespace SelroLia.DOCs.WCF.Communication
{
	[MessageContract]
	public class EmptyRequestMessage
	{
		[MessageHeader]
		public Guid RequestId { get; set; }

		[MessageHeader]
		public TimeSpan? Timeout { get; set; }

		public EmptyRequestMessage() { }

		public EmptyRequestMessage(Guid requestId, TimeSpan? timeout)
		{
			RequestId = requestId;
			Timeout = timeout;
		}
	}
}
