/*
 * Data-contract enum naming the text formats; Xml, value 0, is the default.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.TextSerializers
{
	[DataContract]
	public enum TextFormats
	{
		[EnumMember]
		Xml,

		[EnumMember]
		Json,

		[EnumMember]
		Binary,
	}
}
