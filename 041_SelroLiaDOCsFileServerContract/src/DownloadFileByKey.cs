/*
 * Request to download one file named by a string FileKey and a Storage under a FileAuthToken.
 * Storage and Token use the same Order values, 3 and 4, as in DownloadFile.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadFileByKey
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string FileKey { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Storage { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual FileAuthToken Token { get; set; }
	}
}
