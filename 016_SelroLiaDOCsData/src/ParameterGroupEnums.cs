using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Kind of a parameter group, stored with the group (ParameterGroups.Type): the numbers of 014's
	/// CommonParameterGroupType, which reads the same column (references 1 and links 5 are the groups
	/// whose rights the access-rights cache holds). TableOneToOne is the other name of Table.
	/// </summary>
	[DataContract]
	public enum ParameterGroupType
	{
		[EnumMember] Reference = 1,
		[EnumMember] Table = 2,
		[EnumMember] TableOneToMany = 3,
		[EnumMember] HierarchyTable = 4,
		[EnumMember] Link = 5,
		[EnumMember] CommonTableOneToOne = 6,

		[XmlIgnore] TableOneToOne = Table,
	}

	/// <summary>
	/// Cardinality of a link group. Same numbers as the client's Model.Structure.LinkType.
	/// </summary>
	[DataContract]
	public enum LinkType
	{
		[EnumMember] Undefined = 0,
		[EnumMember] ManyToMany = 1,
		[EnumMember] OneToMany = 2,
		[EnumMember] OneToOne = 3,
		[EnumMember] ManyToOne = 4,
		[EnumMember] AnyReference = 5,
		[EnumMember] SearchQuery = 6,
		// A link by date and time, whose table the structure save always renames (ParameterGroupsGateway).
		[EnumMember] DateTime = 7,
	}

	/// <summary>
	/// Hierarchy of a reference's objects. Same numbers as the client's
	/// Model.Structure.ParameterGroupHierarchyType.
	/// </summary>
	[DataContract]
	public enum ParameterGroupHierarchyType
	{
		[EnumMember] None = 0,
		[EnumMember] Simple = 1,
		[EnumMember] Complex = 2,
	}
}
