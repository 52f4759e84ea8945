/*
 * Batch request for CachingFileClient.DownloadFiles: a list of file entries plus one AuthToken
 * shared by all of them, with null members omitted.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadCachingFiles
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual List<DownloadCachingFileInfo> Files { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual FileAuthToken AuthToken { get; set; }
	}
}
