/*
 * Parameter-group node kind: the prefix is empty, so its segment is just the group id in brackets,
 * such as "[7]".
 */
namespace SelroLia.DOCs.Model.ObjectStructure
{
	public class ParameterGroupStructure : StructureGroupType
	{
		protected override string Prefix => string.Empty;
		public override StructureGroupTypes Type => StructureGroupTypes.ParameterGroup;
		public override bool IsLinkOrParameterGroup => true;

		public override string AppendToPath(string path, StructureGroup structureGroup)
		{
			return AppendToPath(path, structureGroup.GroupId.ToString());
		}
	}
}
