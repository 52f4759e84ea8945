/*
 * Swapped to-one node kind. Overriding the three-argument AppendToPath strips leading '~' on both
 * overloads, so "~~3" becomes "[$SwappedToOne:3]".
 */
namespace SelroLia.DOCs.Model.ObjectStructure
{
	public class SwappedToOneLinkStructure : StructureGroupType
	{
		protected override string Prefix => "$SwappedToOne:";
		public override StructureGroupTypes Type => StructureGroupTypes.SwappedToOne;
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
