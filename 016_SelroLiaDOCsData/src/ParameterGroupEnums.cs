using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Kind of a parameter group, stored with the group. Reference is 0 (access rights of a whole
	/// reference are stored with group type 0) and HierarchyTable is 4; the order is the client's
	/// (Model.Structure.ParameterGroupType). TableOneToOne is the other name of Table.
	/// </summary>
	[DataContract]
	public enum ParameterGroupType
	{
		[EnumMember] Reference = 0,
		[EnumMember] Table = 1,
		[EnumMember] TableOneToMany = 2,
		[EnumMember] Link = 3,
		[EnumMember] HierarchyTable = 4,
		[EnumMember] CommonTableOneToOne = 5,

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
