/*
 * To-any link node kind: its segment is "$ToAny:" plus the group id, and it may hold child groups
 * of its own kind.
 */
namespace SelroLia.DOCs.Model.ObjectStructure
{
	public class ToAnyStructure : StructureGroupType
	{
		protected override string Prefix => "$ToAny:";
		public override StructureGroupTypes Type => StructureGroupTypes.ToAny;
		public override bool IsLinkOrParameterGroup => true;
		public override bool CanContainMultipleReferencesDetalization => true;

		public override string AppendToPath(string path, StructureGroup structureGroup)
		{
			return AppendToPath(path, structureGroup.GroupId.ToString());
		}
	}
}
