using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Whether a parameter can be used, stored in the ActivityStatus column of the parameters
	/// table. Server-side twin of the client's Model.Structure.ParameterActivityStatus: same
	/// members, same numbers.
	/// </summary>
	[DataContract]
	public enum ParameterActivityStatus
	{
		[EnumMember] AccessDenied = 0,
		[EnumMember] AdministrateOnly = 1,
		[EnumMember] Normal = 2,
	}
}
