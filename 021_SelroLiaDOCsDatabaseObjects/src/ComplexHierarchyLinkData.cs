using System.Collections.Generic;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects
{
	/// <summary>
	/// Objects of one level of a complex hierarchy together with the hierarchy links found while
	/// they were read (Links stays null when links were not asked for).
	/// </summary>
	public class ComplexHierarchyLinkData
	{
		public List<HierarchyLink> Links { get; set; }

		public ReferenceDataObjectCollection Objects { get; set; }

		/// <summary>
		/// One hierarchy link read together with the objects.
		/// </summary>
		public class HierarchyLink
		{
			/// <summary>Id of the object read on the row that carried the link.</summary>
			public int ObjectId { get; set; }

			/// <summary>The link itself (null when the row had no link).</summary>
			public HierarchyLinkData Link { get; set; }
		}
	}
}
