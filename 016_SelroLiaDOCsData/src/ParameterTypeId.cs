using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Stored data type of a parameter (field). The numbers are stored with the parameter
	/// description and serve as indexes of the compatibility table in ParameterTypeInfo, so every
	/// value lies in 0..40. Names starting with "_" would mark system types; none are defined.
	/// One name a value: the enum's values are walked (client ParameterType.GetTypeList), so a
	/// second name would list a type twice.
	/// </summary>
	[DataContract]
	public enum ParameterTypeId
	{
		[EnumMember] Date = 0,
		[EnumMember] VarChar = 1,
		[EnumMember] Int = 2,
		[EnumMember] Float = 3,
		[EnumMember] Boolean = 4,
		[EnumMember] Char = 5,
		[EnumMember] Text = 6,
		[EnumMember] TinyInt = 7,
		[EnumMember] Time = 8,
		[EnumMember] Real = 9,
		[EnumMember] Money = 10,
		[EnumMember] SmallMoney = 11,
		[EnumMember] DateTime = 12,
		[EnumMember] Icon = 13,
		[EnumMember] VarBinary = 14,
		[EnumMember] Binary = 15,
		[EnumMember] Percent = 16,
		[EnumMember] NVarChar = 17,
		[EnumMember] Password = 18,
		[EnumMember] NChar = 19,
		[EnumMember] NText = 20,
		[EnumMember] UniqueIdentifier = 21,
		[EnumMember] Decimal = 22,
		[EnumMember] BigInt = 23,
		[EnumMember] SmallInt = 24,
		[EnumMember] Image = 25,
		[EnumMember] Html = 26,
		[EnumMember] Rtf = 27,
		// Storage types of the database layer's providers (numbered after the reference-like
		// types 31..33): an 8-byte floating point, an array of values, a GUID kept as text and a
		// server NUMBER.
		[EnumMember] Double = 34,
		[EnumMember] Array = 35,
		[EnumMember] Guid = 36,
		[EnumMember] Number = 37,
		[EnumMember] XML = 28,
		[EnumMember] DateTimeWithOffset = 29,
		[EnumMember] DataTable = 30,
		// Reference-like types: a file, a document or a hyperlink held by the parameter.
		[EnumMember] Document = 31,
		[EnumMember] File = 32,
		[EnumMember] Hyperlink = 33,
		// Types of the client model's own: an extended parameter, a parameter referring to an
		// extended parameter (an alias), and arrays of floating point values.
		[EnumMember] Extended = 38,
		[EnumMember] ExtendedParameterReference = 39,
		[EnumMember] RealArray = 40,
		[EnumMember] DoubleArray = 41,
	}
}
