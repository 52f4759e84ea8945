/*
 * Result wrapped in Message by CachingFileClient.DownloadFiles. It carries Ids and Sizes as
 * separate arrays and an error exposed through IRequestResult.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadFilesResult : IRequestResult
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int[] Ids { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual long[] Sizes { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual RequestResultError Error { get; set; }

		IRequestResultError IRequestResult.Error => Error;
	}
}
