using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Side of a link on which linked objects are shown. Same numbers as the client's
	/// Model.Structure.LinkVisibility (Invisible, MasterOnly, SlaveOnly, Anywhere).
	/// </summary>
	[DataContract]
	public enum LinkVisibility
	{
		[EnumMember] None = 0,
		[EnumMember] MasterOnly = 1,
		[EnumMember] SlaveOnly = 2,
		[EnumMember] Anywhere = 3,
	}
}
