using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Encryption
{
	/// <summary>
	/// No explicit values: members number 0 to 5 by order, so inserting or reordering shifts them.
	/// </summary>
	[DataContract]
	public enum SymmEncryptionMethod
	{
		[EnumMember]
		DES,

		[EnumMember]
		TRIPLE_DES,

		[EnumMember]
		AES_128,

		[EnumMember]
		AES_192,

		[EnumMember]
		AES_256,

		[EnumMember]
		TRIPLE_DES_3KEY
	}
}
