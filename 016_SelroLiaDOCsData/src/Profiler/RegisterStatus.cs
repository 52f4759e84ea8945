/*
 * Data-contract enum of registration outcomes: Registered is 0, and the two failure kinds are 1
 * and 2.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Profiler
{
	#region Profiler Enums

	[DataContract]
	public enum RegisterStatus
	{
		[EnumMember]
		Registered = 0,
		[EnumMember]
		AuthorizationError = 1,
		[EnumMember]
		NotAdministrator = 2
	}

	#endregion
}
