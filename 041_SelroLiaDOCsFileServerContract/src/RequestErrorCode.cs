/*
 * Lists the failure kinds a file server request reports, serialized as data contract enum members.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public enum RequestErrorCode 
	{
		[EnumMember]
		Internal,
		[EnumMember]
		VersionNotSupported,
		[EnumMember]
		StorageNotFound,
		[EnumMember]
		FileNotFound,
		[EnumMember]
		UploadError
	}
}
