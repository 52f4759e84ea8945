/*
 * Request to download one file named by Id, Version and Storage under one FileAuthToken. Unlike
 * DownloadCachingFile, it carries no server, no file name and no second token.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadFile
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int Version { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Storage { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual FileAuthToken Token { get; set; }
	}
}
