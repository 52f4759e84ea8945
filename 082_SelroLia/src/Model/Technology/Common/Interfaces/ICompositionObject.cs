/*
 * Extends IReferenceObject for composition items with a designation, a caption, its own link,
 * child links and a child count, and a check against the configuration. It also exposes material
 * objects, the link to a given parent, and AddPart, which takes a part and returns the resulting
 * hierarchy link.
 */
using System.Collections.Generic;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface ICompositionObject : IReferenceObject
	{
		string GetShortTypeName();
		string Designation { get; }
		string Caption { get; }
		bool CanContainChildren { get; }
		IComplexHierarchyLink Link { get; }
		IEnumerable<ICompositionObject> GetMaterialObjects();
		IEnumerable<IComplexHierarchyLink> GetComplexHierarchyLinksToChildren();
		int GetChildrenCount();
		IComplexHierarchyLink GetParentLink(ICompositionObject parentObject);
		bool CheckExistInConfiguration();
		IComplexHierarchyLink AddPart(ICompositionObject part);
	}
}
