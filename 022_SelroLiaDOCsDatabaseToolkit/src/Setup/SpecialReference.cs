/*
 * Seven reference kinds; NotSpecial is 0, so it is the default of an unset value.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
	[DataContract]
	public enum SpecialReference
	{
		[EnumMember]
		NotSpecial,
		[EnumMember]
		FileServers,
		[EnumMember]
		Files,
		[EnumMember]
		Nomenclature,
		[EnumMember]
		ProductsStructuresExclusions,
		[EnumMember]
		Workflow,
		[EnumMember]
		NavigationPanel
	}
}
