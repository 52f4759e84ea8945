/*
 * One entry of a DownloadCachingFiles batch. It matches DownloadCachingFile except that it has no
 * AuthToken of its own. The batch supplies one AuthToken for every entry, while each entry keeps
 * its own FileServerAuthToken.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadCachingFileInfo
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
		public virtual FileAuthToken FileServerAuthToken { get; set; }
	}
}
