/*
 * Data-contract enum of export outcomes: Undefined 0, Export 1, ExportError 2, with no FakeType
 * member.
 */
using System.Runtime.Serialization;


namespace SelroLia.DOCs.Data.Logging.Export
{
	[DataContract]
	public enum ExportLogEventType
	{
		[EnumMember]
		Undefined = 0,
		[EnumMember]
		Export = 1,
		[EnumMember]
		ExportError = 2
	}
}
