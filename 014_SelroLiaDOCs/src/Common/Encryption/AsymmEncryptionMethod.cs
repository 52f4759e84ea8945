/*
 * Three RSA choices with explicit values 0 to 2 for serialization.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Encryption
{
	[DataContract]
	public enum AsymmEncryptionMethod 
	{
		[EnumMember]
		RSA_512 = 0,

		[EnumMember]
		RSA_1024 = 1,

		[EnumMember]
		RSA_2048 = 2,
	}
}
