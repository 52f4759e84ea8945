/*
 * Request body for the property lookups of CachingFileClient. Id, Version and Storage name the
 * file, RealServer and FileName go with them, and two separate FileAuthToken values are carried.
 * Members left at 0 or null are not serialized.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class CachingFilePropertiesRequest
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int Version { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Storage { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string RealServer { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual string FileName { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual FileAuthToken AuthToken { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual FileAuthToken FileServerAuthToken { get; set; }
	}
}
