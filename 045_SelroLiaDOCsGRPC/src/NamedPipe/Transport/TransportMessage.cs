using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.GRPC.NamedPipe.Transport
{
	/// <summary>
	/// One control message of the named-pipe transport; DataCase says which part is set. A
	/// PayloadInfo message is followed on the pipe by Size bytes of payload.
	/// </summary>
	[DataContract]
	public sealed class TransportMessage
	{
		[DataMember(Order = 1)]
		public DataOneofCase DataCase { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public RequestInit RequestInit { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public Headers Headers { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public PayloadInfo PayloadInfo { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public RequestControl RequestControl { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public Trailers Trailers { get; set; }
	}

	/// <summary>
	/// First message of a call: the method's full name and the deadline (UTC ticks, 0 for none).
	/// </summary>
	[DataContract]
	public sealed class RequestInit
	{
		[DataMember(Order = 1)]
		public string MethodFullName { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public long DeadlineTicks { get; set; }
	}

	[DataContract]
	public sealed class MetadataEntry
	{
		[DataMember(Order = 1)]
		public string Key { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public string Value { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public byte[] ValueBytes { get; set; }
	}

	[DataContract]
	public sealed class Headers
	{
		[DataMember(Order = 1)]
		public List<MetadataEntry> Metadata { get; set; } = new List<MetadataEntry>();
	}

	[DataContract]
	public sealed class PayloadInfo
	{
		[DataMember(Order = 1)]
		public int Size { get; set; }
	}

	/// <summary>
	/// Last message of a call from the server: the status and the response trailers.
	/// </summary>
	[DataContract]
	public sealed class Trailers
	{
		[DataMember(Order = 1)]
		public int StatusCode { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public string StatusDetail { get; set; }

		[DataMember(Order = 3)]
		public List<MetadataEntry> Metadata { get; set; } = new List<MetadataEntry>();
	}
}
