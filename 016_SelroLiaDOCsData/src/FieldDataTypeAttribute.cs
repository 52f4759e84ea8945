using System;

namespace SelroLia.DOCs.Data
{
	/// <summary>
<<<<<<< HEAD
	/// Marks a member of a table-fields enum with the data type of its database column, so that
	/// query builders can pick the operator text for that type.
=======
	/// Stored data type and nullability of a table field named by an enum member.
>>>>>>> wt-db3
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class FieldDataTypeAttribute : Attribute
	{
<<<<<<< HEAD
		public FieldDataTypeAttribute(ParameterTypeId type)
		{
			Type = type;
		}

		public ParameterTypeId Type { get; }
=======
		public FieldDataTypeAttribute(ParameterTypeId type, bool nullable = false)
		{
			Type = type;
			Nullable = nullable;
		}

		public ParameterTypeId Type { get; }

		public bool Nullable { get; }
>>>>>>> wt-db3
	}
}
