/*
 * Result wrapped in Message by CachingFileClient.DownloadFile. It holds a Size and an error
 * exposed through IRequestResult, and a Size of 0 is not serialized.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadFileResult : IRequestResult
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual long Size { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual RequestResultError Error { get; set; }

		IRequestResultError IRequestResult.Error => Error;
	}
}
