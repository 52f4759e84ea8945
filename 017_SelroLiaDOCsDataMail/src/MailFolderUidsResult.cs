/*
 * Carries a minimum and maximum UID with no generic Value; orders 100 and 101 place them after the
 * inherited Error member.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
	[DataContract]
	public class MailFolderUidsResult : RequestResult
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual int MinUid { get; set; }
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual int MaxUid { get; set; }
	}
}
