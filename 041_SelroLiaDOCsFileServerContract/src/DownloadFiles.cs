/*
 * Batch request listing several files by Id, Version and Storage under one FileAuthToken; a null
 * list or token is left out.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadFiles
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual List<DownloadFileInfo> Files { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual FileAuthToken Token { get; set; }
	}
}
