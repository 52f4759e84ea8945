using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Protection of a system object of the structure. Same numbers as the client's
	/// Model.Structure.SystemObjectType.
	/// </summary>
	[DataContract]
	public enum SystemObjectType
	{
		[EnumMember] NotSystem = 0,
		[EnumMember] Undeletable = 1,
		[EnumMember] ReadOnly = 2,
		[EnumMember] NotReplace = 3,
		[EnumMember] NotChange = 4,
		[EnumMember] NotTransferMasterServer = 5,

		None = NotSystem,
	}
}
