namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
	/// <summary>
	/// This is the kind of a tree node. It sets how the node is built from catalogue data: folders
	/// and references from the catalogue, groups and links from parameter groups.
	/// </summary>
	public enum TreeNodeType
	{
		Reference,
		Folder,
		Parameter,
		ParameterGroup,
		Link,
	}
}
