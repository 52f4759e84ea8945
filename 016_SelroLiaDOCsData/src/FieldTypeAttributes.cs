using System;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Marks a column of a table enum with the type of its values; the argument says whether the
	/// column accepts NULL. One subclass a value type; the query builders read them as the
	/// column's <see cref="FieldDataTypeAttribute"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public abstract class FieldTypeAttribute : FieldDataTypeAttribute
	{
		protected FieldTypeAttribute(ParameterTypeId type, bool nullable) : base(type)
		{
			Nullable = nullable;
		}
	}

	/// <summary>A column holding bool values.</summary>
	public sealed class BooleanFieldTypeAttribute : FieldTypeAttribute
	{
		public BooleanFieldTypeAttribute(bool nullable) : base(ParameterTypeId.Boolean, nullable) { }
	}

	/// <summary>A column holding byte values.</summary>
	public sealed class ByteFieldTypeAttribute : FieldTypeAttribute
	{
		public ByteFieldTypeAttribute(bool nullable) : base(ParameterTypeId.TinyInt, nullable) { }
	}

	/// <summary>A column holding short values.</summary>
	public sealed class Int16FieldTypeAttribute : FieldTypeAttribute
	{
		public Int16FieldTypeAttribute(bool nullable) : base(ParameterTypeId.SmallInt, nullable) { }
	}

	/// <summary>A column holding int values.</summary>
	public sealed class Int32FieldTypeAttribute : FieldTypeAttribute
	{
		public Int32FieldTypeAttribute(bool nullable) : base(ParameterTypeId.Int, nullable) { }
	}

	/// <summary>A column holding long values.</summary>
	public sealed class Int64FieldTypeAttribute : FieldTypeAttribute
	{
		public Int64FieldTypeAttribute(bool nullable) : base(ParameterTypeId.BigInt, nullable) { }
	}

	/// <summary>A column holding string values.</summary>
	public sealed class StringFieldTypeAttribute : FieldTypeAttribute
	{
		public StringFieldTypeAttribute(bool nullable) : base(ParameterTypeId.NVarChar, nullable) { }
	}

	/// <summary>A column holding Guid values.</summary>
	public sealed class GuidFieldTypeAttribute : FieldTypeAttribute
	{
		public GuidFieldTypeAttribute(bool nullable) : base(ParameterTypeId.UniqueIdentifier, nullable) { }
	}

	/// <summary>A column holding DateTime values.</summary>
	public sealed class DateTimeFieldTypeAttribute : FieldTypeAttribute
	{
		public DateTimeFieldTypeAttribute(bool nullable) : base(ParameterTypeId.DateTime, nullable) { }
	}

	/// <summary>A column holding DateTimeOffset values.</summary>
	public sealed class DateTimeWithOffsetFieldTypeAttribute : FieldTypeAttribute
	{
		public DateTimeWithOffsetFieldTypeAttribute(bool nullable) : base(ParameterTypeId.DateTimeWithOffset, nullable) { }
	}
}
