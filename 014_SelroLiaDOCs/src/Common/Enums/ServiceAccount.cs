/*
 * Four account kinds, valued 0 to 3, marked for both [Serializable] and data-contract
 * serialization.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Enums
{
	[Serializable]
	[DataContract]
	public enum ServiceAccount
	{
		[EnumMember]
		LocalService = 0,
		[EnumMember]
		NetworkService = 1,
		[EnumMember]
		LocalSystem = 2,
		[EnumMember]
		User = 3,
	}
}
