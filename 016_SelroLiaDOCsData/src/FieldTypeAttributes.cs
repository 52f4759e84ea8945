using System;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Marks a column of a table enum with the type of its values; the argument says whether the
	/// column accepts NULL. One subclass a value type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public abstract class FieldTypeAttribute : Attribute
	{
		protected FieldTypeAttribute(bool nullable)
		{
			Nullable = nullable;
		}

		public bool Nullable { get; }
	}

	/// <summary>A column holding bool values.</summary>
	public sealed class BooleanFieldTypeAttribute : FieldTypeAttribute
	{
		public BooleanFieldTypeAttribute(bool nullable) : base(nullable) { }
	}

	/// <summary>A column holding byte values.</summary>
	public sealed class ByteFieldTypeAttribute : FieldTypeAttribute
	{
		public ByteFieldTypeAttribute(bool nullable) : base(nullable) { }
	}

	/// <summary>A column holding short values.</summary>
	public sealed class Int16FieldTypeAttribute : FieldTypeAttribute
	{
		public Int16FieldTypeAttribute(bool nullable) : base(nullable) { }
	}

	/// <summary>A column holding int values.</summary>
	public sealed class Int32FieldTypeAttribute : FieldTypeAttribute
	{
		public Int32FieldTypeAttribute(bool nullable) : base(nullable) { }
	}

	/// <summary>A column holding long values.</summary>
	public sealed class Int64FieldTypeAttribute : FieldTypeAttribute
	{
		public Int64FieldTypeAttribute(bool nullable) : base(nullable) { }
	}

	/// <summary>A column holding string values.</summary>
	public sealed class StringFieldTypeAttribute : FieldTypeAttribute
	{
		public StringFieldTypeAttribute(bool nullable) : base(nullable) { }
	}

	/// <summary>A column holding Guid values.</summary>
	public sealed class GuidFieldTypeAttribute : FieldTypeAttribute
	{
		public GuidFieldTypeAttribute(bool nullable) : base(nullable) { }
	}

	/// <summary>A column holding DateTime values.</summary>
	public sealed class DateTimeFieldTypeAttribute : FieldTypeAttribute
	{
		public DateTimeFieldTypeAttribute(bool nullable) : base(nullable) { }
	}

	/// <summary>A column holding DateTimeOffset values.</summary>
	public sealed class DateTimeWithOffsetFieldTypeAttribute : FieldTypeAttribute
	{
		public DateTimeWithOffsetFieldTypeAttribute(bool nullable) : base(nullable) { }
	}
}
