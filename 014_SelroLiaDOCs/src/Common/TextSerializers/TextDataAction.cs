/*
 * Reads one attribute, by name, as a value of type T, through the TextDataReader method that fits
 * T. The static table maps each supported type to a delegate that calls that method. The private
 * constructor runs once, when Instance is first touched for a given T. It either takes the table's
 * delegate or falls back to ReadEnum. Callers go through TextDataAction<T>.Instance.Read(reader,
 * name), which only forwards to the stored delegate.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.TextSerializers
{
	/// <summary>
	/// Reads an attribute of type T through the reader's typed methods (ReadIntAttribute,
	/// ReadNullableGuidAttribute and so on); an enum is read from its name or number. The reader
	/// method is chosen once per T.
	/// </summary>
	internal sealed class TextDataAction<T>
	{
		/// <summary>
		/// A static field of a generic class exists once per closed type, so each T builds its own
		/// copy of this table. Each value's return type equals its key: for example, typeof(int)
		/// maps to a Func returning int. An enum or a nullable enum is not a key.
		/// </summary>
		private static readonly Dictionary<Type, Delegate> _readers = new Dictionary<Type, Delegate>
		{
			{ typeof(string), new Func<TextDataReader, string, string>((r, n) => r.ReadStringAttribute(n)) },
			{ typeof(bool), new Func<TextDataReader, string, bool>((r, n) => r.ReadBoolAttribute(n)) },
			{ typeof(bool?), new Func<TextDataReader, string, bool?>((r, n) => r.ReadNullableBoolAttribute(n)) },
			{ typeof(char), new Func<TextDataReader, string, char>((r, n) => r.ReadCharAttribute(n)) },
			{ typeof(char?), new Func<TextDataReader, string, char?>((r, n) => r.ReadNullableCharAttribute(n)) },
			{ typeof(sbyte), new Func<TextDataReader, string, sbyte>((r, n) => r.ReadSByteAttribute(n)) },
			{ typeof(sbyte?), new Func<TextDataReader, string, sbyte?>((r, n) => r.ReadNullableSByteAttribute(n)) },
			{ typeof(byte), new Func<TextDataReader, string, byte>((r, n) => r.ReadByteAttribute(n)) },
			{ typeof(byte?), new Func<TextDataReader, string, byte?>((r, n) => r.ReadNullableByteAttribute(n)) },
			{ typeof(short), new Func<TextDataReader, string, short>((r, n) => r.ReadShortAttribute(n)) },
			{ typeof(short?), new Func<TextDataReader, string, short?>((r, n) => r.ReadNullableShortAttribute(n)) },
			{ typeof(ushort), new Func<TextDataReader, string, ushort>((r, n) => r.ReadUShortAttribute(n)) },
			{ typeof(ushort?), new Func<TextDataReader, string, ushort?>((r, n) => r.ReadNullableUShortAttribute(n)) },
			{ typeof(int), new Func<TextDataReader, string, int>((r, n) => r.ReadIntAttribute(n)) },
			{ typeof(int?), new Func<TextDataReader, string, int?>((r, n) => r.ReadNullableIntAttribute(n)) },
			{ typeof(uint), new Func<TextDataReader, string, uint>((r, n) => r.ReadUIntAttribute(n)) },
			{ typeof(uint?), new Func<TextDataReader, string, uint?>((r, n) => r.ReadNullableUIntAttribute(n)) },
			{ typeof(long), new Func<TextDataReader, string, long>((r, n) => r.ReadLongAttribute(n)) },
			{ typeof(long?), new Func<TextDataReader, string, long?>((r, n) => r.ReadNullableLongAttribute(n)) },
			{ typeof(ulong), new Func<TextDataReader, string, ulong>((r, n) => r.ReadULongAttribute(n)) },
			{ typeof(ulong?), new Func<TextDataReader, string, ulong?>((r, n) => r.ReadNullableULongAttribute(n)) },
			{ typeof(float), new Func<TextDataReader, string, float>((r, n) => r.ReadFloatAttribute(n)) },
			{ typeof(float?), new Func<TextDataReader, string, float?>((r, n) => r.ReadNullableFloatAttribute(n)) },
			{ typeof(double), new Func<TextDataReader, string, double>((r, n) => r.ReadDoubleAttribute(n)) },
			{ typeof(double?), new Func<TextDataReader, string, double?>((r, n) => r.ReadNullableDoubleAttribute(n)) },
			{ typeof(decimal), new Func<TextDataReader, string, decimal>((r, n) => r.ReadDecimalAttribute(n)) },
			{ typeof(decimal?), new Func<TextDataReader, string, decimal?>((r, n) => r.ReadNullableDecimalAttribute(n)) },
			{ typeof(Guid), new Func<TextDataReader, string, Guid>((r, n) => r.ReadGuidAttribute(n)) },
			{ typeof(Guid?), new Func<TextDataReader, string, Guid?>((r, n) => r.ReadNullableGuidAttribute(n)) },
			{ typeof(DateTime), new Func<TextDataReader, string, DateTime>((r, n) => r.ReadDateTimeAttribute(n)) },
			{ typeof(DateTime?), new Func<TextDataReader, string, DateTime?>((r, n) => r.ReadNullableDateTimeAttribute(n)) },
			{ typeof(TimeSpan), new Func<TextDataReader, string, TimeSpan>((r, n) => r.ReadTimeSpanAttribute(n)) },
			{ typeof(TimeSpan?), new Func<TextDataReader, string, TimeSpan?>((r, n) => r.ReadNullableTimeSpanAttribute(n)) },
			{ typeof(byte[]), new Func<TextDataReader, string, byte[]>((r, n) => r.ReadBytesAttribute(n)) },
		};

		// Made after the reader table above: static fields are set in the order they are written.
		public static TextDataAction<T> Instance { get; } = new TextDataAction<T>();

		/// <summary>
		/// The delegate picked by the constructor; it is fixed for the life of the single Instance.
		/// </summary>
		private readonly Func<TextDataReader, string, T> _read;

		private TextDataAction()
		{
			// The cast cannot fail, because the key equals T and that entry returns T. Any type
			// not in the table falls back to ReadEnum, so an unsupported T such as object is
			// refused only when Read is called, not when Instance is made.
			_read = _readers.TryGetValue(typeof(T), out var reader) ? (Func<TextDataReader, string, T>)reader : ReadEnum;
		}

		public T Read(TextDataReader reader, string name) => _read(reader, name);

		/// <summary>
		/// An enum (or nullable enum) from its name or number; a missing attribute gives default(T).
		/// Any other type is not supported.
		/// </summary>
		private static T ReadEnum(TextDataReader reader, string name)
		{
			// For T = Color? this yields Color. For a plain T, GetUnderlyingType returns null and
			// T itself is used.
			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			// The check uses the underlying type, so plain and nullable enums both pass, and any
			// other type throws on every call.
			if (!type.IsEnum)
				throw new NotSupportedException(typeof(T).FullName);

			var text = reader.ReadStringAttribute(name);
			// An empty or missing text gives null for a nullable enum and the zero value for a
			// plain enum.
			if (string.IsNullOrEmpty(text))
				return default;

			// Enum.Parse here matches names case-sensitively and also takes numeric text, so "2"
			// gives the member valued 2, defined or not. Text that fits neither throws
			// ArgumentException. The boxed enum unboxes into T even when T is the nullable form.
			return (T)Enum.Parse(type, text);
		}
	}
}
