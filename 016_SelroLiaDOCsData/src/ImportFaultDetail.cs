/*
 * Serializable fault detail for an import that carries one text field.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	[DataContract]
	public class ImportFaultDetail
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string FileFormatProductVersion { get; set; }
	}
}
