/*
 * To-one link node kind: its segment is "$ToOne:" plus the group id, as in "[$ToOne:5]".
 */
namespace SelroLia.DOCs.Model.ObjectStructure
{
	public class ToOneStructure : StructureGroupType
	{
		protected override string Prefix => "$ToOne:";
		public override StructureGroupTypes Type => StructureGroupTypes.ToOne;
		public override bool IsLinkOrParameterGroup => true;

		public override string AppendToPath(string path, StructureGroup structureGroup)
		{
			return AppendToPath(path, structureGroup.GroupId.ToString());
		}
	}
}
