/*
 * Data contract pairing an object id with a name, each left out of the payload when null.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
	[DataContract]
	public class ProductStructureData
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string ObjectId { get; set; }
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Name { get; set; }
	}
}
