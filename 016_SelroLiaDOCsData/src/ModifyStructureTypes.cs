/*
 * Request to change the structure types under a hierarchy link. It carries the ids to apply, the
 * ids to remove and a replace flag, all stored exactly as passed to the constructor, with no copy
 * or null check. ToString shows only the link id, for example "Id:12".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ModifyStructureTypes
	{
		public ModifyStructureTypes(int hierarchyLinkId, IReadOnlyCollection<int> structureTypeIds, IReadOnlyCollection<int> removingStructureTypeIds, bool replace)
		{
			HierarchyLinkId            = hierarchyLinkId;
			StructureTypeIds           = structureTypeIds;
			RemovingStructureTypeIds   = removingStructureTypeIds;
			Replace                    = replace;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int HierarchyLinkId
		{
			get;
			set;
		}

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual IReadOnlyCollection<int> StructureTypeIds
		{
			get;
			set;
		}

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual IReadOnlyCollection<int> RemovingStructureTypeIds
		{
			get;
			set;
		}

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual bool Replace
		{
			get;
			set;
		}

		public override string ToString()
		{
			return $"Id:{HierarchyLinkId}";
		}
	}
}
