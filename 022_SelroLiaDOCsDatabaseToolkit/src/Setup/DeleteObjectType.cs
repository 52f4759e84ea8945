/*
 * Nine kinds of object, marked DataContract and EnumMember so the values can be serialized by
 * name.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
	[DataContract]
	public enum DeleteObjectType
	{
		[EnumMember]
		ParameterGroup,
		[EnumMember]
		Parameter,
		[EnumMember]
		DialogGroup,
		[EnumMember]
		DialogPage,
		[EnumMember]
		Class,
		[EnumMember]
		ReferenceObject,
		[EnumMember]
		EventHandler,
		[EnumMember]
		ClassGroupSettings,
		[EnumMember]
		SchemeStages
	}
}
