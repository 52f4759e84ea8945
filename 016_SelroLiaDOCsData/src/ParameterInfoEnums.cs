using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Kind of a parameter description: an ordinary field of the group table, an extended
	/// parameter (values in the extended values tables) or a generated one.
	/// </summary>
	[DataContract]
	public enum ParameterInfoType
	{
		[EnumMember] Standard = 0,
		[EnumMember] Extended = 1,
		[EnumMember] Generated = 2,
		/// <summary>
		/// The parameter was found in no definition table.
		/// </summary>
		[EnumMember] None = -1,
	}

	/// <summary>
	/// How a parameter may be changed. Same numbers as the client's Model.Structure.ParameterEditType; Calculated is the server's own.
	/// </summary>
	[DataContract]
	public enum ParameterEditType
	{
		[EnumMember] ChangeFromUIDenied = 0,
		[EnumMember] ChangeFromUIAllowed = 1,
		[EnumMember] AnyChangeDenied = 2,
		[EnumMember] ChangeFromGridAllowed = 3,
		[EnumMember] ChangeFromGridDenied = 4,
		/// <summary>A calculated parameter: its value is not written with the record (UserParametersWriter).</summary>
		[EnumMember] Calculated = 5,
	}

	/// <summary>
	/// The list of values of a parameter: none, or a list that may be editable (values changed by
	/// users) and expandable (values added by users). Flags, combined by the client's builder.
	/// </summary>
	[Flags]
	[DataContract]
	public enum ParameterValueListType
	{
		[EnumMember] None = 0,
		[EnumMember] Fixed = 1,
		[EnumMember] Editable = 2,
		[EnumMember] Expandable = 4,
		/// <summary>The parameter takes one value of the list, not several.</summary>
		[EnumMember] SingleValue = 8,
		/// <summary>The list itself may be edited (its values added and removed) by users.</summary>
		[EnumMember] EditableList = 16,
	}

	/// <summary>
	/// How a parameter gets its value: entered (None), a static value or a calculated expression.
	/// </summary>
	[DataContract]
	public enum ParameterCalculationType
	{
		[EnumMember] None = 0,
		[EnumMember] Static = 1,
		[EnumMember] ExpressionS = 2,
	}

	/// <summary>
	/// Whether values of one parameter type can be moved to another (ParameterTypeInfo's table).
	/// The table's rules list only restrictions, so Compatible is 0: a cell no rule fills stays
	/// compatible. SameType is not produced by the table.
	/// </summary>
	public enum TypesCompatibility
	{
		Compatible = 0,
		Partially = 1,
		PartiallyWithCast = 2,
		Incompatible = 3,
		SameType = 4,
	}
}
