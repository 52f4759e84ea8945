using System;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Stored data type and nullability of a table field named by an enum member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class FieldDataTypeAttribute : Attribute
	{
		public FieldDataTypeAttribute(ParameterTypeId type, bool nullable = false)
		{
			Type = type;
			Nullable = nullable;
		}

		public ParameterTypeId Type { get; }

		public bool Nullable { get; }
	}
}
