/*
 * Upload data contracts: a request pairs file descriptions with an auth token, and a result
 * exposes its error through the shared result interface.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class UploadFileResult : IRequestResult
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual RequestResultError Error { get; set; }

		/// <summary>
		/// Returns the same Error property, seen through the interface type.
		/// </summary>
		IRequestResultError IRequestResult.Error => Error;
	}

	[DataContract]
	public class UploadFiles
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual List<UploadFileInfo> Files { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual FileAuthToken Token { get; set; }
	}
}
