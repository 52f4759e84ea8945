using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SelroLia.DOCs.References.StructureTypes;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// The structure types of a hierarchy link in older versions, where a link could belong to
	/// several (the obsolete NomenclatureHierarchyLink.StructureTypes, read by the structure-types
	/// search path item); a link now has one structure type
	/// (<see cref="ComplexHierarchyLink.StructureTypeId"/>).
	/// </summary>
	[Obsolete("Hierarchy links can now have only one structure type")]
	public class StructureTypesCollection : ReadOnlyCollection<StructureTypesReferenceObject>
	{
		public StructureTypesCollection(IList<StructureTypesReferenceObject> structureTypes, bool isLoaded)
			: base(structureTypes)
		{
			IsLoaded = isLoaded;
		}

		/// <summary>
		/// Whether the link's structure types have been read (the collection then holds all of them).
		/// </summary>
		public bool IsLoaded { get; }
	}
}
