/*
 * Batch request listing files by key and storage under one FileAuthToken, the key-based
 * counterpart of DownloadFiles.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadFilesByKeys
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual List<DownloadFileByKeyInfo> FilesByKeys { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual FileAuthToken Token { get; set; }
	}
}
