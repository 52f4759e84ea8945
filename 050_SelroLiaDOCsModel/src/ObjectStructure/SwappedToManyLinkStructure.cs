/*
 * Swapped to-many node kind. All leading '~' are stripped from the item, so "~12" after path "A"
 * gives "A.[$SwappedToMany:12]".
 */
namespace SelroLia.DOCs.Model.ObjectStructure
{
	public class SwappedToManyLinkStructure : StructureGroupType
	{
		protected override string Prefix => "$SwappedToMany:";
		public override StructureGroupTypes Type => StructureGroupTypes.SwappedToMany;
		public override bool IsLinkOrParameterGroup => true;

		public override string AppendToPath(string path, StructureGroup structureGroup)
		{
			return AppendToPath(path, structureGroup.GroupId.ToString());
		}

		public override string AppendToPath(string path, HierarchyDirections hierarchyDirection, string pathItem)
		{
			return base.AppendToPath(path, hierarchyDirection, pathItem.TrimStart('~'));
		}
	}
}
