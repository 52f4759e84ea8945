/*
 * Adds typed column fields to a multi-value DML query, where each column's values are read from a
 * shared list of objects through a caller-supplied selector. Every overload turns the column name
 * into the database's naming form through query.Database.Naming. It then wraps the list, the
 * offset, the count and the selector in a field object matching the selector's return type, and
 * hands that to AddFieldCore. The same query is returned, so calls chain. A type has a String-name
 * and an enum-name overload; DateTime values also have separate Date and Time entry points.
 */
namespace SelroLia.DOCs.SqlMapper.Databases
{
	using System;
	using System.Collections.Generic;

	using SelroLia.DOCs.SqlMapper.Queries;

	/// <summary>
	/// Extension methods over any MultiValueFieldsDMLQuery. The generic TQuery parameter keeps the
	/// caller's concrete query type through a chain, so query.AddField(...).AddField(...) still
	/// exposes members of the derived class rather than only the base type.
	/// </summary>
	public static class TMultiValuePartObjectFieldsFluentApi
	{
		/// <summary>
		/// Overloads are picked by the selector's return type. A lambda such as o =&gt; o.IsActive,
		/// where IsActive is bool, binds here rather than to the Boolean? overload, because C#
		/// prefers the delegate whose return type exactly matches the lambda's inferred return
		/// type. No argument is checked here: a null list or selector reaches the field constructor
		/// unchanged, and offset and count are passed through as given.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Boolean> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			// The constructor takes offset and count before the selector, the reverse of this
			// method's parameter order; keep that order when adding new overloads. The name goes
			// through Naming.GetName before the field is built, so the field holds the converted
			// column name, not the raw string.
			query.AddFieldCore(new BoolMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Enum-named twin of the String overload. The Enum constraint means a string argument
		/// cannot bind here, because inference would give TEnum = String, which fails the
		/// constraint and drops this candidate. Callers therefore reach exactly one of the pair,
		/// decided by the type of name.
		/// </summary>
		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Boolean> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			// The explicit <TEnum> type argument hands the enum's static type to the naming
			// service, not only its boxed value.
			query.AddFieldCore(new BoolMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable counterpart: a selector returning bool? binds here. A selector returning plain
		/// bool binds to the non-nullable overload above, even though bool converts to bool?.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Boolean?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableBoolMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Boolean?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableBoolMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Byte selector. A lambda returning a byte property binds here, not to Int16 or Int32,
		/// because its inferred return type is exactly Byte, even though byte widens to the larger
		/// integer types.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Byte> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new ByteMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Byte> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new ByteMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable Byte selector, chosen when the lambda's inferred return type is byte?.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Byte?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableByteMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Byte?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableByteMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Int16 selector. A lambda returning a short property binds here rather than to the Int32
		/// or Int64 overloads, which it could also convert to.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Int16> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new ShortMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Int16> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new ShortMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable Int16 selector, for lambdas whose inferred return type is short?.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Int16?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableShortMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Int16?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableShortMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Int32 selector. An integer literal body such as o =&gt; 0 infers Int32 and binds here,
		/// so a constant meant for a smaller or larger column type needs a cast in the lambda.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Int32> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new IntMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Int32> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new IntMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable Int32 selector, for lambdas whose inferred return type is int?.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Int32?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableIntMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Int32?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableIntMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Int64 selector. A lambda returning a long property binds here; an int-valued lambda does
		/// not, because the Int32 overload matches its inferred type exactly.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Int64> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new LongMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Int64> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new LongMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable Int64 selector, for lambdas whose inferred return type is long?.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Int64?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableLongMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Int64?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableLongMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Single selector. A lambda returning a float property binds here, not to Double, because
		/// Single is its exact inferred return type.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Single> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new FloatMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Single> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new FloatMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable Single selector, for lambdas whose inferred return type is float?.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Single?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableFloatMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Single?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableFloatMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Double selector. A literal body such as o =&gt; 1.5 infers Double and lands here, not on
		/// the Single or Decimal overloads.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Double> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new DoubleMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Double> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new DoubleMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable Double selector, for lambdas whose inferred return type is double?.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Double?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableDoubleMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Double?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableDoubleMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Decimal selector, reached by lambdas returning decimal values or m-suffixed literals.
		/// Integer-typed lambdas do not reach it, because their own integer overloads match
		/// exactly.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Decimal> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new DecimalMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Decimal> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new DecimalMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable Decimal selector, for lambdas whose inferred return type is decimal?.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Decimal?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableDecimalMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Decimal?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableDecimalMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// String selector. String is a reference type, so there is no separate nullable overload;
		/// a selector returning null for some objects still binds here.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, String> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new StringMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, String> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new StringMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Plain AddField with a DateTime selector creates the DateTime field type. A delegate's
		/// return type cannot distinguish a date-only or time-only column, so those use the
		/// differently named AddFieldDate and AddFieldTime methods below.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, DateTime> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new DateTimeMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new DateTimeMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Same selector shape as the DateTime overload but a different field class, chosen by
		/// method name alone; switching a call between AddField and AddFieldDate changes the field
		/// type with no other change at the call site.
		/// </summary>
		public static TQuery AddFieldDate<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, DateTime> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new DateMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddFieldDate<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new DateMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Time-of-day variant over a DateTime selector, chosen by method name like AddFieldDate;
		/// it builds the Time field class with the same name, range and selector arguments.
		/// </summary>
		public static TQuery AddFieldTime<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, DateTime> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new TimeMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddFieldTime<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new TimeMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable DateTime selector, for lambdas whose inferred return type is DateTime?. A
		/// selector returning plain DateTime binds to the non-nullable overload instead.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableDateTimeMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableDateTimeMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable date variant: the method name picks the Date field family, and the DateTime?
		/// selector type picks its nullable member.
		/// </summary>
		public static TQuery AddFieldDate<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableDateMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddFieldDate<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableDateMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable time variant, chosen by the AddFieldTime name together with a DateTime?
		/// selector.
		/// </summary>
		public static TQuery AddFieldTime<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableTimeMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddFieldTime<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableTimeMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Guid selector. A lambda returning Guid binds here rather than to Guid?, by the same
		/// exact-return-type rule as the other value types.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Guid> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new GuidMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Guid> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new GuidMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Nullable Guid selector, for lambdas whose inferred return type is Guid?.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Guid?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new NullableGuidMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Guid?> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new NullableGuidMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Byte-array selector. Like String it is a reference type, so this one overload also
		/// covers selectors that return null for some objects.
		/// </summary>
		public static TQuery AddField<TQuery, T>(this TQuery query, String name, IReadOnlyList<T> objects, Func<T, Byte[]> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery
		{
			query.AddFieldCore(new ByteArrayMultiValuePartObjectField<T>(query.Database.Naming.GetName(name), objects, offset, count, getValue));
			return query;
		}

		/// <summary>
		/// Enum-named twin of the byte-array overload. Like every TEnum overload it differs from
		/// its String twin only in calling GetName&lt;TEnum&gt;, so a change to field construction
		/// must be made in both.
		/// </summary>
		public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Byte[]> getValue, Int32 offset = 0, Int32 count = 0) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
		{
			query.AddFieldCore(new ByteArrayMultiValuePartObjectField<T>(query.Database.Naming.GetName<TEnum>(name), objects, offset, count, getValue));
			return query;
		}
	}
}
