/*
 * Request to copy one file version, named by Id and Version, from SourceStorage to
 * DestinationeStorage under a FileAuthToken; members at 0 or null are not serialized.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class CopyFileVersionMessage
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int Version { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string SourceStorage { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string DestinationeStorage { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual FileAuthToken Token { get; set; }
	}
}
