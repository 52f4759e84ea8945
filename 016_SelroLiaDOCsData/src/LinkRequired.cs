using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// On which side a link must be filled. Server-side twin of the client's
	/// Model.Structure.LinkRequired: same members, same numbers (the order of LinkVisibility with
	/// NotRequired in place of None).
	/// </summary>
	[DataContract]
	public enum LinkRequired
	{
		[EnumMember] NotRequired = 0,
		[EnumMember] MasterOnly = 1,
		[EnumMember] SlaveOnly = 2,
		[EnumMember] Anywhere = 3,
	}
}
