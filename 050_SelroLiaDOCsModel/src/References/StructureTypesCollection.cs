using System;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// The structure types of a hierarchy link in older versions, where a link could belong to
	/// several (the obsolete NomenclatureHierarchyLink.StructureTypes); a link now has one structure
	/// type (<see cref="ComplexHierarchyLink.StructureTypeId"/>), and nothing reads this any more.
	/// </summary>
	[Obsolete("Hierarchy links can now have only one structure type")]
	public class StructureTypesCollection
	{
	}
}
