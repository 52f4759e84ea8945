/*
 * Exposes a contiguous slice of a caller's object list as one named column of values, with one
 * class per value kind, each deriving from MultiValueField. Each accessor shifts the row index by
 * the stored offset, passes the object at that position through the getter delegate, and returns
 * the result either raw or as text. Text comes in three forms: a context-aware one handed to
 * ParameterProcessing, a plain one through database.Escaping, and a typed one. Where the plain and
 * typed forms differ at all, they differ only in how a null is written. Nothing is cached, so
 * every read calls the getter again on the list as it is at that moment.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Column of byte arrays read from a slice of _objects. Unlike the nullable classes below, it
	/// has no branch of its own for a null result. Whatever the getter returns, null included, goes
	/// straight to the escaping or construction call.
	/// </summary>
	internal sealed class ByteArrayMultiValuePartObjectField<T> : MultiValueField<byte[]>
	{
		/// <summary>
		/// Source rows. Only the reference is stored, so changes made to the list after
		/// construction show up in later reads, and in RowCount when _count is not positive.
		/// </summary>
		private readonly IReadOnlyList<T> _objects;
		/// <summary>
		/// Index in _objects of row 0. Every accessor adds it to the row index, and nothing here
		/// compares it with the list length.
		/// </summary>
		private readonly Int32 _offset;
		/// <summary>
		/// Requested row count. Zero or a negative value means every object from _offset to the end
		/// of the list, and RowCount works this out again each time it is read.
		/// </summary>
		private readonly Int32 _count;
		/// <summary>
		/// Projection from an object to its column value. It is called once per accessor call, so a
		/// getter with side effects runs again on each read of the same row.
		/// </summary>
		private readonly Func<T, byte[]> _getValue;

		/// <summary>
		/// No argument is checked here, so a bad offset, count or null reference surfaces only
		/// later, when a member uses it.
		/// </summary>
		public ByteArrayMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, byte[]> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		/// <summary>
		/// Example: with 10 objects and _offset 4, a _count of 0 gives 6 rows (objects 4 to 9),
		/// while a _count of 3 gives 3 rows (objects 4 to 6). A positive _count is returned
		/// unchanged, without being compared to the list length.
		/// </summary>
		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.ByteArray;
		public override Type LanguageType => typeof(byte[]);

		/// <summary>
		/// Context-aware rendering: the projected array for _objects[rowIndex + _offset] is handed,
		/// with the database and context, to ParameterProcessing.ConstructByteArray, which produces
		/// the resulting text.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructByteArray(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// Plain rendering passes the projected array to database.Escaping.Escape. For example,
		/// rowIndex 2 with _offset 4 reads _objects[6].
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex) => database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// The typed form yields exactly the same text as the plain form here, because this class
		/// has no separate typed-null path.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex) => database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// Returns whatever the getter returns for the shifted row, with no escaping.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override byte[] GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column of nullable Booleans over the same offset-and-count slice. This class and the ones
	/// after it share one pattern. The plain form writes a null as the literal NULL, and the typed
	/// form writes it as a tagged null from Escaping.EscapeNullWithType. Non-null values are
	/// unwrapped and escaped the same way in both forms.
	/// </summary>
	internal sealed class NullableBoolMultiValuePartObjectField<T> : MultiValueField<Boolean?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		/// <summary>
		/// May return null. Both escaping accessors test for that before unwrapping.
		/// </summary>
		private readonly Func<T, Boolean?> _getValue;

		/// <summary>
		/// Keeps the slice as given, so row r always reads _objects[r + _offset].
		/// </summary>
		public NullableBoolMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, Boolean?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		/// <summary>
		/// Same rule as the byte-array column: a non-positive _count means the rest of the list
		/// from _offset.
		/// </summary>
		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.Bool;
		public override Type LanguageType => typeof(Boolean?);

		/// <summary>
		/// This overload does not test for null itself. The nullable value goes whole to
		/// ParameterProcessing.ConstructNullableBool.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableBool(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// Reads the row once into a local so the getter runs a single time. It then returns the
		/// text NULL for a missing value, or the escaped Boolean otherwise.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			Boolean? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// For a null, EscapeNullWithType is given DataTypes.Bool, the same tag that Type reports,
		/// so the null carries the column's type. Non-null values go through the same Escape call
		/// as the plain form.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			Boolean? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.Bool);
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// Raw value, null included, with no text conversion.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override Boolean? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column of nullable bytes, built like the Boolean column. DataTypes.Byte is both the Type and
	/// the tag for a typed null.
	/// </summary>
	internal sealed class NullableByteMultiValuePartObjectField<T> : MultiValueField<Byte?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		private readonly Func<T, Byte?> _getValue;

		public NullableByteMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, Byte?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		/// <summary>
		/// Example: with 5 objects, _offset 5 and _count 0 give 0 rows, while _offset 0 gives 5.
		/// </summary>
		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.Byte;
		public override Type LanguageType => typeof(Byte?);

		/// <summary>
		/// The nullable byte, null included, is passed unchanged to
		/// ParameterProcessing.ConstructNullableByte.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableByte(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// A null getter result yields the text NULL without calling Escape, because Escape
		/// receives the unwrapped Byte.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			Byte? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// A null becomes EscapeNullWithType(DataTypes.Byte). Otherwise the unwrapped byte is
		/// escaped.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			Byte? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.Byte);
			return database.Escaping.Escape(value.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override Byte? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column of nullable 16-bit integers, reported and null-tagged as DataTypes.Short.
	/// </summary>
	internal sealed class NullableShortMultiValuePartObjectField<T> : MultiValueField<Int16?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		private readonly Func<T, Int16?> _getValue;

		public NullableShortMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, Int16?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		/// <summary>
		/// Recomputed on every read from _count, _offset and the current list length.
		/// </summary>
		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.Short;
		public override Type LanguageType => typeof(Int16?);

		/// <summary>
		/// The nullable value goes whole to ParameterProcessing.ConstructNullableShort, so the null
		/// case is handled there, not here.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableShort(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// Returns NULL for a missing value. Otherwise the unwrapped Int16 is escaped.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			Int16? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// A null is tagged DataTypes.Short. Non-null text matches the plain form.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			Int16? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.Short);
			return database.Escaping.Escape(value.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override Int16? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column of nullable 32-bit integers over the same slice, tagged DataTypes.Int.
	/// </summary>
	internal sealed class NullableIntMultiValuePartObjectField<T> : MultiValueField<Int32?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		/// <summary>
		/// Returning null from this projection takes the NULL branch in both escaping accessors.
		/// </summary>
		private readonly Func<T, Int32?> _getValue;

		public NullableIntMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, Int32?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.Int;
		public override Type LanguageType => typeof(Int32?);

		/// <summary>
		/// The context path forwards the nullable value to
		/// ParameterProcessing.ConstructNullableInt.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableInt(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// The getter runs once per call, and the local keeps the null test and the escape on the
		/// same value.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			Int32? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// Typed null through EscapeNullWithType(DataTypes.Int). Non-null values use the same
		/// Escape as the plain form.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			Int32? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.Int);
			return database.Escaping.Escape(value.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override Int32? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column of nullable 64-bit integers, reported and null-tagged as DataTypes.Long.
	/// </summary>
	internal sealed class NullableLongMultiValuePartObjectField<T> : MultiValueField<Int64?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		private readonly Func<T, Int64?> _getValue;

		public NullableLongMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, Int64?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.Long;
		public override Type LanguageType => typeof(Int64?);

		/// <summary>
		/// Context-aware text comes from ParameterProcessing.ConstructNullableLong, with null
		/// passed through.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableLong(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// NULL for a missing value. Otherwise the unwrapped Int64 is escaped.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			Int64? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// Null is tagged DataTypes.Long.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			Int64? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.Long);
			return database.Escaping.Escape(value.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override Int64? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column of nullable single-precision floats, tagged DataTypes.Float.
	/// </summary>
	internal sealed class NullableFloatMultiValuePartObjectField<T> : MultiValueField<Single?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		private readonly Func<T, Single?> _getValue;

		public NullableFloatMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, Single?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.Float;
		public override Type LanguageType => typeof(Single?);

		/// <summary>
		/// The nullable float is handed to ParameterProcessing.ConstructNullableFloat with the
		/// database and context.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableFloat(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// NULL for a missing value. Otherwise the unwrapped Single goes to Escape.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			Single? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// Null is tagged DataTypes.Float. Non-null values are rendered as in the plain form.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			Single? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.Float);
			return database.Escaping.Escape(value.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override Single? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column of nullable double-precision values, tagged DataTypes.Double.
	/// </summary>
	internal sealed class NullableDoubleMultiValuePartObjectField<T> : MultiValueField<Double?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		private readonly Func<T, Double?> _getValue;

		public NullableDoubleMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, Double?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.Double;
		public override Type LanguageType => typeof(Double?);

		/// <summary>
		/// Forwards the nullable double to ParameterProcessing.ConstructNullableDouble.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableDouble(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// NULL for a missing value. Otherwise the unwrapped Double goes to Escape.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			Double? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// Null is tagged DataTypes.Double.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			Double? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.Double);
			return database.Escaping.Escape(value.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override Double? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column of nullable decimals, tagged DataTypes.Decimal.
	/// </summary>
	internal sealed class NullableDecimalMultiValuePartObjectField<T> : MultiValueField<Decimal?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		private readonly Func<T, Decimal?> _getValue;

		public NullableDecimalMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, Decimal?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.Decimal;
		public override Type LanguageType => typeof(Decimal?);

		/// <summary>
		/// Forwards the nullable decimal to ParameterProcessing.ConstructNullableDecimal.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableDecimal(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// NULL for a missing value. Otherwise the unwrapped Decimal goes to Escape.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			Decimal? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// Null is tagged DataTypes.Decimal.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			Decimal? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.Decimal);
			return database.Escaping.Escape(value.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override Decimal? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column of nullable DateTime values escaped through the general Escape overload. Its
	/// LanguageType, DateTime?, is shared with the Date and Time columns below, so Type is what
	/// tells the three apart.
	/// </summary>
	internal sealed class NullableDateTimeMultiValuePartObjectField<T> : MultiValueField<DateTime?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		private readonly Func<T, DateTime?> _getValue;

		public NullableDateTimeMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, DateTime?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.DateTime;
		public override Type LanguageType => typeof(DateTime?);

		/// <summary>
		/// Forwards the value to ParameterProcessing.ConstructNullableDateTime.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableDateTime(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// NULL for a missing value. Otherwise the unwrapped DateTime goes to Escape.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			DateTime? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// Null is tagged DataTypes.DateTime.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			DateTime? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.DateTime);
			return database.Escaping.Escape(value.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override DateTime? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column holding the same DateTime? values, but reported as DataTypes.Date and rendered
	/// through Escaping.EscapeDate instead of Escape.
	/// </summary>
	internal sealed class NullableDateMultiValuePartObjectField<T> : MultiValueField<DateTime?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		private readonly Func<T, DateTime?> _getValue;

		public NullableDateMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, DateTime?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.Date;
		public override Type LanguageType => typeof(DateTime?);

		/// <summary>
		/// The context path uses ParameterProcessing.ConstructNullableDate rather than the DateTime
		/// constructor.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableDate(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// NULL for a missing value. Otherwise the unwrapped DateTime is rendered by EscapeDate.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			DateTime? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.EscapeDate(value.Value);
		}

		/// <summary>
		/// A non-null value goes through EscapeDate, as in the plain form.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			DateTime? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.DateTime);
			return database.Escaping.EscapeDate(value.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override DateTime? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column holding DateTime? values reported as DataTypes.Time and rendered through
	/// Escaping.EscapeTime.
	/// </summary>
	internal sealed class NullableTimeMultiValuePartObjectField<T> : MultiValueField<DateTime?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		private readonly Func<T, DateTime?> _getValue;

		public NullableTimeMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, DateTime?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.Time;
		public override Type LanguageType => typeof(DateTime?);

		/// <summary>
		/// The context path uses ParameterProcessing.ConstructNullableTime.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableTime(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// NULL for a missing value. Otherwise the unwrapped DateTime is rendered by EscapeTime.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			DateTime? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.EscapeTime(value.Value);
		}

		/// <summary>
		/// Null is tagged DataTypes.Time. Non-null values use EscapeTime, as in the plain form.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			DateTime? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.Time);
			return database.Escaping.EscapeTime(value.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override DateTime? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}

	/// <summary>
	/// Column of nullable Guids over the same slice, reported and null-tagged as DataTypes.Guid.
	/// </summary>
	internal sealed class NullableGuidMultiValuePartObjectField<T> : MultiValueField<Guid?>
	{
		private readonly IReadOnlyList<T> _objects;
		private readonly Int32 _offset;
		private readonly Int32 _count;
		private readonly Func<T, Guid?> _getValue;

		public NullableGuidMultiValuePartObjectField(String name, IReadOnlyList<T> objects, Int32 offset, Int32 count, Func<T, Guid?> getValue)
			: base(name)
		{
			_objects = objects;
			_offset = offset;
			_count = count;
			_getValue = getValue;
		}

		public override Int32 RowCount => _count <= 0 ? _objects.Count - _offset : _count;
		public override DataTypes Type => DataTypes.Guid;
		public override Type LanguageType => typeof(Guid?);

		/// <summary>
		/// Forwards the nullable Guid to ParameterProcessing.ConstructNullableGuid.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, SqlContext context, Int32 rowIndex) => ParameterProcessing.ConstructNullableGuid(database, context, _getValue(_objects[rowIndex + _offset]));

		/// <summary>
		/// NULL for a missing value. Otherwise the unwrapped Guid goes to Escape.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedString(Database database, Int32 rowIndex)
		{
			Guid? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return "NULL";
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// Null is tagged DataTypes.Guid. Non-null text matches the plain form.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override String GetEscapedStringWithType(Database database, Int32 rowIndex)
		{
			Guid? value = _getValue(_objects[rowIndex + _offset]);
			if (value is null)
				return database.Escaping.EscapeNullWithType(DataTypes.Guid);
			return database.Escaping.Escape(value.Value);
		}

		/// <summary>
		/// Raw nullable Guid for the shifted row, read fresh through the getter.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal override Guid? GetValue(Int32 rowIndex) => _getValue(_objects[rowIndex + _offset]);
	}
}
