/*
 * Request result that adds PartCount, which is left out of serialized data when zero.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail;

[DataContract]
public class TasksRequestResult : RequestResult
{
	[DataMember(Order = 100, EmitDefaultValue = false)]
	public virtual int PartCount { get; set; }
}
