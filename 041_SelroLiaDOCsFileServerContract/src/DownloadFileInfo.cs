/*
 * One Id, Version and Storage triple inside a DownloadFiles batch; the batch's single Token covers
 * every entry.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadFileInfo
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int Version { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Storage { get; set; }
	}
}
