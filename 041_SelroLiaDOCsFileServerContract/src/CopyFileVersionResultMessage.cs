/*
 * Result of a version copy that holds only an error, exposed to IRequestResult through an explicit
 * property.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class CopyFileVersionResultMessage : IRequestResult
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual RequestResultError Error { get; set; }

		IRequestResultError IRequestResult.Error => Error;
	}
}
