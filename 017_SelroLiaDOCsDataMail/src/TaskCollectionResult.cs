/*
 * A list of MailTask results that also returns a RequestGuid, placed at order 200 after the
 * Objects list.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
	[DataContract]
	public class TaskCollectionResult : CollectionRequestResult<MailTask>
	{
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual Guid RequestGuid { get; set; }
	}
}
