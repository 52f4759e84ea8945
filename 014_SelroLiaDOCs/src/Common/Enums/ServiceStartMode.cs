/*
 * Values run 2 to 4, so the default value 0 matches no member.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Enums
{
	[Serializable]
	[DataContract]
	public enum ServiceStartMode
	{
		[EnumMember]
		Automatic = 2,
		[EnumMember]
		Manual = 3,
		[EnumMember]
		Disabled = 4,
	}
}
