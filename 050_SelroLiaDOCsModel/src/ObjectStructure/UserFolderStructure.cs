/*
 * User-folder node kind: its segment names the folder by UserFolderName rather than a group id,
 * and the create and delete command locks are fixed at false.
 */
namespace SelroLia.DOCs.Model.ObjectStructure
{
	public class UserFolderStructure : StructureGroupType
	{
		public override bool? ShowCreateCommandLock => false;
		public override bool? ShowDeleteCommandLock => false;
		protected override string Prefix => "$UserFolder:";
		public override StructureGroupTypes Type => StructureGroupTypes.UserFolder;
		public override bool IsLinkOrParameterGroup => false;

		public override string AppendToPath(string path, StructureGroup structureGroup)
		{
			return AppendToPath(path, structureGroup.GroupSettings.UserFolderName);
		}
	}
}
