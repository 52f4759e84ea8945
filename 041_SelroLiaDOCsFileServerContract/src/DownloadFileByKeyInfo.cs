/*
 * One key and storage pair inside a DownloadFilesByKeys batch, with no token of its own.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadFileByKeyInfo
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string FileKey { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Storage { get; set; }
	}
}
