using System;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Marks a member of a table-fields enum with the data type of its database column, so that
	/// query builders can pick the operator text for that type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class FieldDataTypeAttribute : Attribute
	{
		public FieldDataTypeAttribute(ParameterTypeId type)
		{
			Type = type;
		}

		public ParameterTypeId Type { get; }

		/// <summary>
		/// Whether the field takes NULL; values escaped for it may then be written as NULL.
		/// </summary>
		public bool Nullable { get; set; }
	}
}
