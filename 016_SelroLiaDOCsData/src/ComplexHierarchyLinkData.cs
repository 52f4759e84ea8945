using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// One level of a complex hierarchy as the server returns it: the objects of the level and,
	/// when the level is read below a parent (or not from the first level), the hierarchy links
	/// found while the objects were filled.
	/// </summary>
	[DataContract]
	public class ComplexHierarchyLinkData
	{
		[DataMember]
		public ReferenceDataObjectCollection Objects { get; set; }

		[DataMember]
		public List<HierarchyLink> Links { get; set; }

		/// <summary>
		/// A parent-child link between two objects of the hierarchy.
		/// </summary>
		[DataContract]
		public class HierarchyLink
		{
			[DataMember]
			public int ParentId { get; set; }

			[DataMember]
			public int ChildId { get; set; }
		}
	}
}
