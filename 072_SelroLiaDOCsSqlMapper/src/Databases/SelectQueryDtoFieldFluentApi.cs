/*
 * Supplies typed extension methods for SelectQuery<TResult>, each registering a selected field
 * together with a callback that stores the field's value into a result object. Every method
 * forwards its arguments unchanged to an AddField overload on the query and returns that call's
 * result typed as SelectQuery<TResult>, so calls can be chained. The wrappers differ only in three
 * ways: the delegate's value type, which fixes the parameter type of a caller's lambda; whether
 * the field is named by a string or an enum value; and whether an alias string is passed along.
 * Each value-type region holds eight overloads, four for the plain type and four for its nullable
 * form. The string and byte[] regions hold four, because those reference types already accept
 * null.
 */
using System;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Static and non-generic, as C# requires of a class that declares extension methods. It keeps
	/// no state, so every call's effect lives in the query passed as this. These wrappers make no
	/// checks of their own on a null name, alias, callback or query, or on duplicate names; any
	/// such handling, and the timing of when the callback runs, belong to AddField.
	/// </summary>
	public static class SelectQueryDtoFieldFluentApi
	{

		#region bool

		/// <summary>
		/// Simplest form: a string column name and a callback. In query.AddBoolField("IsActive",
		/// (r, v) =&gt; r.Active = v), v is typed bool because of the Action&lt;TResult, bool&gt;
		/// parameter, so the lambda needs no explicit parameter types. Assigning v to a member of
		/// another type fails at compile time instead of at run time.
		/// </summary>
		public static SelectQuery<TResult> AddBoolField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, bool> readField)
        {
            return query.AddField(name, readField);
        }

        /// <summary>
        /// Names the field with an enum value instead of a string. The Enum constraint limits TEnum
        /// to enum types or System.Enum itself, so an int or a string cannot be passed here. The
        /// value goes to AddField as TEnum with no conversion in this method, so how an enum value
        /// becomes a column name is decided there.
        /// </summary>
        public static SelectQuery<TResult> AddBoolField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, bool> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        /// <summary>
        /// Adds an alias between the name and the callback. Name and alias are both strings, so
        /// swapping them compiles without complaint. The order (name, alias, readField) is kept the
        /// same in every alias overload and in the AddField call it forwards to.
        /// </summary>
        public static SelectQuery<TResult> AddBoolField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, bool> readField)
        {
            return query.AddField(name, alias, readField);
        }

        /// <summary>
        /// Pairs the enum name with a string alias. Because name is TEnum and alias is string, the
        /// two cannot be swapped by mistake, unlike in the string-name alias overload.
        /// </summary>
        public static SelectQuery<TResult> AddBoolField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, bool> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		/// <summary>
		/// Nullable form: the callback receives bool?, which can hold null as well as true or
		/// false. The non-nullable AddBoolField gives its callback no way to receive null, so
		/// choose this overload when the member being filled is bool?.
		/// </summary>
		public static SelectQuery<TResult> AddNullableBoolField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, bool?> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableBoolField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, bool?> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableBoolField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, bool?> readField)
        {
            return query.AddField(name, alias, readField);
        }

        /// <summary>
        /// Closes the eight bool overloads. Every later value-type region repeats this same grid of
        /// plain and nullable, string or enum name, with or without alias. A change to one pattern
        /// therefore needs the matching change in each region to keep the overloads consistent.
        /// </summary>
        public static SelectQuery<TResult> AddNullableBoolField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, bool?> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		#endregion


		#region byte

		/// <summary>
		/// byte is unsigned, with a range of 0 to 255. This wrapper does no range check or
		/// conversion of its own; it only fixes the callback's parameter as byte.
		/// </summary>
		public static SelectQuery<TResult> AddByteField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, byte> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddByteField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, byte> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddByteField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, byte> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddByteField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, byte> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		/// <summary>
		/// byte? gives the callback 256 possible values plus null. It is chosen over AddByteField
		/// only when the target member is itself nullable.
		/// </summary>
		public static SelectQuery<TResult> AddNullableByteField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, byte?> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableByteField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, byte?> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableByteField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, byte?> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddNullableByteField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, byte?> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		#endregion


		#region short

		/// <summary>
		/// short is System.Int16, with a range of -32768 to 32767. Choosing AddShortField over
		/// AddIntField changes nothing but the delegate type handed to AddField, which is the only
		/// thing that distinguishes these regions from one another.
		/// </summary>
		public static SelectQuery<TResult> AddShortField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, short> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddShortField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, short> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddShortField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, short> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddShortField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, short> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		/// <summary>
		/// short? lets the callback receive null alongside the Int16 range. The arguments are
		/// otherwise forwarded exactly as in AddShortField.
		/// </summary>
		public static SelectQuery<TResult> AddNullableShortField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, short?> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableShortField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, short?> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableShortField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, short?> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddNullableShortField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, short?> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		#endregion


		#region int

		/// <summary>
		/// int is System.Int32. A lambda such as (r, v) =&gt; r.Count = v binds v as int here.
		/// Passed to AddLongField instead, the same lambda binds v as long, and assigning it to an
		/// int member would then fail to compile without a cast.
		/// </summary>
		public static SelectQuery<TResult> AddIntField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, int> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddIntField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, int> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddIntField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, int> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddIntField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, int> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		/// <summary>
		/// With int?, a callback such as (r, v) =&gt; r.Count = v ?? 0 can map null to a default.
		/// The delegate passes through untouched, so any null handling the caller wants is written
		/// inside the callback.
		/// </summary>
		public static SelectQuery<TResult> AddNullableIntField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, int?> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableIntField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, int?> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableIntField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, int?> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddNullableIntField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, int?> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		#endregion


		#region long

		/// <summary>
		/// long is System.Int64, with a range of roughly plus or minus 9.22 × 10^18. It is the
		/// widest integer type offered by this class.
		/// </summary>
		public static SelectQuery<TResult> AddLongField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, long> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddLongField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, long> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddLongField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, long> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddLongField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, long> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		/// <summary>
		/// Nullable Int64 form. It has the same argument order as AddLongField, but the callback
		/// may receive null.
		/// </summary>
		public static SelectQuery<TResult> AddNullableLongField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, long?> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableLongField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, long?> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableLongField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, long?> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddNullableLongField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, long?> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		#endregion


		#region float

		/// <summary>
		/// float is single precision, about 7 significant digits. A value such as 0.1 has no exact
		/// float representation, and this wrapper neither rounds nor converts the value.
		/// </summary>
		public static SelectQuery<TResult> AddFloatField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, float> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddFloatField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, float> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddFloatField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, float> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddFloatField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, float> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		/// <summary>
		/// float? form. Its callback may receive null, and otherwise it behaves like AddFloatField.
		/// </summary>
		public static SelectQuery<TResult> AddNullableFloatField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, float?> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableFloatField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, float?> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableFloatField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, float?> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddNullableFloatField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, float?> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		#endregion


		#region double

		/// <summary>
		/// double is about 15 to 17 significant digits. It still cannot hold 0.1 exactly; use the
		/// decimal overloads when exact base-10 values matter.
		/// </summary>
		public static SelectQuery<TResult> AddDoubleField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, double> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddDoubleField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, double> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddDoubleField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, double> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddDoubleField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, double> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		/// <summary>
		/// double? form, forwarded with the same arguments as AddDoubleField.
		/// </summary>
		public static SelectQuery<TResult> AddNullableDoubleField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, double?> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableDoubleField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, double?> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableDoubleField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, double?> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddNullableDoubleField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, double?> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		#endregion


		#region decimal

		/// <summary>
		/// decimal keeps base-10 digits exactly, up to 28 or 29 significant digits, so 0.1 is
		/// represented exactly, unlike with float or double. Pick this wrapper when the member
		/// being filled is decimal.
		/// </summary>
		public static SelectQuery<TResult> AddDecimalField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, decimal> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddDecimalField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, decimal> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddDecimalField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, decimal> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddDecimalField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, decimal> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		/// <summary>
		/// decimal? form. The callback can receive null as well as any decimal value.
		/// </summary>
		public static SelectQuery<TResult> AddNullableDecimalField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, decimal?> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableDecimalField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, decimal?> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableDecimalField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, decimal?> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddNullableDecimalField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, decimal?> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		#endregion


		#region string

		/// <summary>
		/// No AddNullableStringField exists. string is a reference type, so Action&lt;TResult,
		/// string&gt; can already be called with null, and the callback should allow for a null
		/// string arriving through this same signature.
		/// </summary>
		public static SelectQuery<TResult> AddStringField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, string> readField)
        {
            return query.AddField(name, readField);
        }

        /// <summary>
        /// String callback with an enum-valued field name. The enum value goes to AddField as
        /// TEnum, exactly as in the other enum overloads.
        /// </summary>
        public static SelectQuery<TResult> AddStringField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, string> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddStringField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, string> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddStringField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, string> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		#endregion


		#region DateTime

		/// <summary>
		/// DateTime is a struct, so this non-nullable form cannot deliver null to the callback. The
		/// value's Kind is whatever it carries when it reaches the callback; this method neither
		/// sets nor converts it.
		/// </summary>
		public static SelectQuery<TResult> AddDateTimeField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, DateTime> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddDateTimeField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, DateTime> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddDateTimeField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, DateTime> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddDateTimeField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, DateTime> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		/// <summary>
		/// DateTime? form, for members that may hold no date. Null can reach the callback only
		/// through this nullable signature.
		/// </summary>
		public static SelectQuery<TResult> AddNullableDateTimeField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, DateTime?> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableDateTimeField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, DateTime?> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableDateTimeField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, DateTime?> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddNullableDateTimeField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, DateTime?> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		#endregion


		#region Guid

		/// <summary>
		/// Guid is a 16-byte struct, so this callback cannot receive null. Use AddNullableGuidField
		/// when the member being filled is Guid?.
		/// </summary>
		public static SelectQuery<TResult> AddGuidField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, Guid> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddGuidField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, Guid> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddGuidField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, Guid> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddGuidField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, Guid> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		/// <summary>
		/// Guid? form. Its arguments are forwarded unchanged, in the same order as AddGuidField.
		/// </summary>
		public static SelectQuery<TResult> AddNullableGuidField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, Guid?> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableGuidField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, Guid?> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddNullableGuidField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, Guid?> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddNullableGuidField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, Guid?> readField) where TEnum : Enum
        {
            return query.AddField(name, alias, readField);
        }

		#endregion


		#region byte[]

		/// <summary>
		/// byte[] is a reference type, so, as with string, there is a single set of four overloads
		/// and the callback may receive null. The array reference reaches the callback as AddField
		/// supplies it; this method makes no copy.
		/// </summary>
		public static SelectQuery<TResult> AddByteArrayField<TResult>(this SelectQuery<TResult> query, string name, Action<TResult, byte[]> readField)
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddByteArrayField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, Action<TResult, byte[]> readField) where TEnum : Enum
        {
            return query.AddField(name, readField);
        }

        public static SelectQuery<TResult> AddByteArrayField<TResult>(this SelectQuery<TResult> query, string name, string alias, Action<TResult, byte[]> readField)
        {
            return query.AddField(name, alias, readField);
        }

        public static SelectQuery<TResult> AddByteArrayField<TResult, TEnum>(this SelectQuery<TResult> query, TEnum name, string alias, Action<TResult, byte[]> readField) where TEnum : Enum
        {
            // Last overload in the class: enum name, alias and byte[] callback, forwarded in the
            // same name, alias, readField order as every other alias overload.
            return query.AddField(name, alias, readField);
        }

		#endregion
	}
}
