/*
 * Result of a key-based batch download. It carries a Keys array and a Sizes array as separate
 * members, plus an error exposed through IRequestResult; null arrays are omitted.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadFilesByKeysResult : IRequestResult
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string[] Keys { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual long[] Sizes { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual RequestResultError Error { get; set; }

		IRequestResultError IRequestResult.Error => Error;
	}
}
