/*
 * Data contract carrying a ReferenceDataObject, an object id and a HierarchyLinkData together; all
 * three members share Order 1, so their order falls back to names.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class LinkDataObject
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual ReferenceDataObject Object { get; set; }

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int ObjectId { get; set; }

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual HierarchyLinkData Link { get; set; }
	}
}
