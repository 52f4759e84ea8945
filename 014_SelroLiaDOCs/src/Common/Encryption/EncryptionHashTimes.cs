/*
 * Data-contract enum whose members carry explicit odd values from 3 to 13.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Encryption
{
	[DataContract]
	public enum EncryptionHashTimes
	{
		/// <summary>
		/// Default is 3, so default(EncryptionHashTimes) is 0, matching no member.
		/// </summary>
		[EnumMember]
		Default = 3,

		[EnumMember]
		forSymmetricKey = 5,

		[EnumMember]
		forAsymmetricKey = 9,

		[EnumMember]
		forExportImport = 11,

		[EnumMember]
		forHashParameter = 13
	}
	
}
