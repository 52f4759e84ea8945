using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Visibility of a reference, stored in the Visible column of the parameter groups table.
	/// Server-side twin of the client's Model.Structure.ParameterGroupVisibility: same members,
	/// same numbers.
	/// </summary>
	[DataContract]
	public enum ParameterGroupVisibility
	{
		[EnumMember] Invisible = 0,
		[EnumMember] Visible = 1,
		[EnumMember] InvisibleInCatalog = 2,
	}
}
