/*
 * Data-contract enum of database error kinds; Unknown is -1, which leaves Missing as the zero
 * default.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Errors
{
	[DataContract]
	public enum DatabaseErrorType
	{
		[EnumMember]
		Unknown = -1,

		[EnumMember]
		Missing = 0,

		[EnumMember]
		Deadlock = 1,
	}
}
