/*
 * Upload outcome holding only an error, which the explicit interface property exposes as
 * IRequestResultError through IRequestResult.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail;

[DataContract]
public class UploadFileResult : IRequestResult
{
	[DataMember(Order = 1, EmitDefaultValue = false)]
	public virtual RequestResultError Error { get; set; }

	IRequestResultError IRequestResult.Error
	{
		get { return this.Error; }
	}
}
