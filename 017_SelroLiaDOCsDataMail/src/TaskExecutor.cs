/*
 * Serializable record of one executor of a mail task: the user, the dates the task was received,
 * read, accepted and completed, progress, status, comment and extension fields.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail;

[DataContract]
public class TaskExecutor
{
	[DataMember(Order = 1, EmitDefaultValue = false)]
	public virtual int UserId { get; set; }

	[DataMember(Order = 2, EmitDefaultValue = false)]
	public virtual string Name { get; set; }

	[DataMember(Order = 3, EmitDefaultValue = false)]
	public virtual DateTime? ReceivedDate { get; set; }

	[DataMember(Order = 4, EmitDefaultValue = false)]
	public virtual DateTime? ReadDate { get; set; }

	[DataMember(Order = 5, EmitDefaultValue = false)]
	public virtual DateTime? AcceptDate { get; set; }

	/// <summary>
	/// With EmitDefaultValue false, a zero here, like a zero UserId or any null field, is left out
	/// of the serialized data and read back as the default.
	/// </summary>
	[DataMember(Order = 6, EmitDefaultValue = false)]
	public virtual int PercentComplete { get; set; }

	[DataMember(Order = 7, EmitDefaultValue = false)]
	public virtual DateTime? CompleteDate { get; set; }

	[DataMember(Order = 8, EmitDefaultValue = false)]
	public virtual TaskStatus Status { get; set; }

	[DataMember(Order = 9, EmitDefaultValue = false)]
	public virtual string Comment { get; set; }

	[DataMember(Order = 10, EmitDefaultValue = false)]
	public virtual string ExtendedType { get; set; }

	[DataMember(Order = 11, EmitDefaultValue = false)]
	public virtual string ExtendedData { get; set; }
}
