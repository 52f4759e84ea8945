/*
 * Data-contract enum of import outcomes: Undefined 0, Import 1, ImportError 2, with no FakeType
 * member.
 */
using System.Runtime.Serialization;


namespace SelroLia.DOCs.Data.Logging.Import
{
	[DataContract]
	public enum ImportDataLogEventType
	{
		[EnumMember]
		Undefined = 0,
		[EnumMember]
		Import = 1,
		[EnumMember]
		ImportError = 2
	}
}
