/*
 * Keeps the Type objects of the primitive, string, Guid, date and time, byte-array and nullable
 * types in static readonly fields. Code can then compare against them with no repeated typeof
 * calls.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.Internal
{
	/// <summary>
	/// The CLR types of the mapper's data types, kept once so type checks compare references.
	/// </summary>
	internal static class Types
	{
		public static readonly Type Object = typeof(object);
		public static readonly Type Bool = typeof(bool);
		public static readonly Type Byte = typeof(byte);
		public static readonly Type Short = typeof(short);
		public static readonly Type Int = typeof(int);
		public static readonly Type Long = typeof(long);
		public static readonly Type Float = typeof(float);
		public static readonly Type Double = typeof(double);
		public static readonly Type Decimal = typeof(decimal);
		public static readonly Type String = typeof(string);
		public static readonly Type Guid = typeof(Guid);
		public static readonly Type DateTime = typeof(DateTime);
		public static readonly Type TimeSpan = typeof(TimeSpan);
		public static readonly Type ByteArray = typeof(byte[]);
		/// <summary>
		/// Each nullable entry is a different Type from its underlying type; for example Int is not
		/// NullableInt. A check that accepts both must test both entries or first unwrap the type
		/// with Nullable.GetUnderlyingType.
		/// </summary>
		public static readonly Type NullableBool = typeof(bool?);
		public static readonly Type NullableByte = typeof(byte?);
		public static readonly Type NullableShort = typeof(short?);
		public static readonly Type NullableInt = typeof(int?);
		public static readonly Type NullableLong = typeof(long?);
		public static readonly Type NullableFloat = typeof(float?);
		public static readonly Type NullableDouble = typeof(double?);
		public static readonly Type NullableDecimal = typeof(decimal?);
		public static readonly Type NullableGuid = typeof(Guid?);
		public static readonly Type NullableDateTime = typeof(DateTime?);
		public static readonly Type NullableTimeSpan = typeof(TimeSpan?);
	}
}
