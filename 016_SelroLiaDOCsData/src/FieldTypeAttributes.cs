using System;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Marks a column of a table enum as holding bool values; the argument says whether the column
	/// accepts NULL.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class BooleanFieldTypeAttribute : Attribute
	{
		public BooleanFieldTypeAttribute(bool nullable)
		{
			Nullable = nullable;
		}

		public bool Nullable { get; }
	}

	/// <summary>
	/// Marks a column of a table enum as holding byte values; the argument says whether the column
	/// accepts NULL.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class ByteFieldTypeAttribute : Attribute
	{
		public ByteFieldTypeAttribute(bool nullable)
		{
			Nullable = nullable;
		}

		public bool Nullable { get; }
	}

	/// <summary>
	/// Marks a column of a table enum as holding short values; the argument says whether the column
	/// accepts NULL.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class Int16FieldTypeAttribute : Attribute
	{
		public Int16FieldTypeAttribute(bool nullable)
		{
			Nullable = nullable;
		}

		public bool Nullable { get; }
	}

	/// <summary>
	/// Marks a column of a table enum as holding int values; the argument says whether the column
	/// accepts NULL.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class Int32FieldTypeAttribute : Attribute
	{
		public Int32FieldTypeAttribute(bool nullable)
		{
			Nullable = nullable;
		}

		public bool Nullable { get; }
	}

	/// <summary>
	/// Marks a column of a table enum as holding long values; the argument says whether the column
	/// accepts NULL.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class Int64FieldTypeAttribute : Attribute
	{
		public Int64FieldTypeAttribute(bool nullable)
		{
			Nullable = nullable;
		}

		public bool Nullable { get; }
	}

	/// <summary>
	/// Marks a column of a table enum as holding string values; the argument says whether the column
	/// accepts NULL.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class StringFieldTypeAttribute : Attribute
	{
		public StringFieldTypeAttribute(bool nullable)
		{
			Nullable = nullable;
		}

		public bool Nullable { get; }
	}

	/// <summary>
	/// Marks a column of a table enum as holding Guid values; the argument says whether the column
	/// accepts NULL.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class GuidFieldTypeAttribute : Attribute
	{
		public GuidFieldTypeAttribute(bool nullable)
		{
			Nullable = nullable;
		}

		public bool Nullable { get; }
	}

	/// <summary>
	/// Marks a column of a table enum as holding DateTime values; the argument says whether the column
	/// accepts NULL.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class DateTimeFieldTypeAttribute : Attribute
	{
		public DateTimeFieldTypeAttribute(bool nullable)
		{
			Nullable = nullable;
		}

		public bool Nullable { get; }
	}

	/// <summary>
	/// Marks a column of a table enum as holding DateTimeOffset values; the argument says whether the column
	/// accepts NULL.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class DateTimeWithOffsetFieldTypeAttribute : Attribute
	{
		public DateTimeWithOffsetFieldTypeAttribute(bool nullable)
		{
			Nullable = nullable;
		}

		public bool Nullable { get; }
	}
}
