/*
 * Two data-contract enums for the named-pipe transport: one names which kind of data a message
 * carries, the other a request control signal, each with None as its zero default.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.GRPC.NamedPipe.Transport
{
	[DataContract]
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[SuppressMessage("ReSharper", "CheckNamespace")]
	public enum DataOneofCase
	{
		/// <summary>
		/// DataContractSerializer writes EnumMember values by name, so renaming a member changes
		/// what is serialized.
		/// </summary>
		[EnumMember]
		None = 0,
		[EnumMember]
		RequestInit = 1,
		[EnumMember]
		Headers = 2,
		[EnumMember]
		PayloadInfo = 3,
		[EnumMember]
		RequestControl = 4,
		[EnumMember]
		Trailers = 5,
	}
}

namespace SelroLia.DOCs.GRPC.NamedPipe.Transport
{
	[DataContract]
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[SuppressMessage("ReSharper", "CheckNamespace")]
	public enum RequestControl
	{
		[EnumMember]
		None = 0,
		[EnumMember]
		Cancel = 1,
		[EnumMember]
		StreamEnd = 2,
	}
}
