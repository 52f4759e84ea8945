/*
 * Serializable fault detail for an export that carries a numeric code and two text fields, each
 * omitted when empty.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ExportFaultDetail
	{
		[DataMember(Order = 1, EmitDefaultValue = false)] public virtual int Code { get; set; }
		[DataMember(Order = 2, EmitDefaultValue = false)] public virtual string Information { get; set; }
		[DataMember(Order = 3, EmitDefaultValue = false)] public virtual string Message { get; set; }
	}
}
