/*
 * Data-contract enums with implicit values: ExecutionPlace has Service 0 and Client 1;
 * ProtocolType has Unknown 0, HTTP 1 and SOAP 2.
 */
using System.Runtime.Serialization;


namespace SelroLia.DOCs.Data.Logging.WebServices
{
	[DataContract]
	public enum ExecutionPlace
	{
		[EnumMember]
		Service,
		[EnumMember]
		Client
	}

	[DataContract]
	public enum ProtocolType
	{
		[EnumMember]
		Unknown,
		[EnumMember]
		HTTP,
		[EnumMember]
		SOAP
	}
}
