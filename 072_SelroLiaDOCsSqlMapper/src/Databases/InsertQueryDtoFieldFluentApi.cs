/*
 * Adds typed fluent extension methods to insert queries, in two families: returning-field
 * registrations and condition terms. Each Add…ReturningField overload passes a column name and a
 * setter delegate to the query's own AddReturningField. The name can be a string or an enum
 * member, and the delegate's value type decides which typed registration runs. Each WithTerm
 * overload maps the field through the database's naming and qualifies it with the query's data
 * alias. It then wraps the field, operator and value in a type-specific term object and appends
 * that term to the query's Where collection. Every method returns the query, so calls can be
 * chained.
 */
using System;

using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases;

/// <summary>
/// Static holder for the extensions. It keeps no state of its own, so every effect lands on the
/// query instance passed in.
/// </summary>
public static class InsertQueryDtoFieldFluentApi
{
	/// <summary>
	/// Registers a bool column whose value readField writes into the result object. Whatever
	/// AddReturningField returns is passed straight back, so the chain continues on that object.
	/// </summary>
	public static InsertQuery<TResult> AddBoolReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, bool> readField)
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// Enum-named variant: the enum member goes to AddReturningField's enum-accepting form, which
	/// decides how it becomes a column name. The where TEnum : Enum constraint keeps plain integers
	/// and other structs from binding here.
	/// </summary>
	public static InsertQuery<TResult> AddBoolReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, bool> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// TQuery is generic rather than plain InsertQuery so the caller gets back its own concrete
	/// query type and can keep calling subclass members. Any InsertQuery qualifies, including those
	/// without a result type, unlike the returning-field methods, which need
	/// InsertQuery&lt;TResult&gt;.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, bool value) where TQuery : InsertQuery
	{
		// The logical field name is mapped through the naming attached to the query's database, so
		// the term carries that database's spelling rather than the raw text passed in.
		string name = query.Database.Naming.GetName(field);
		// The mapped name is qualified with the query's DataAlias before the term is built. The
		// term also receives the query itself, and it is added to Where right away, so it uses the
		// naming and alias the query has at the moment of this call.
		query.Where.AddTerm(new OperatorTermBool(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		// Returning the same instance lets several WithTerm calls stack their terms on one query.
		return query;
	}

	/// <summary>
	/// Enum form of the bool term: the enum member is resolved by GetName's enum overload, then
	/// takes the same alias-and-append steps as the string form.
	/// </summary>
	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, bool value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermBool(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// A bool? setter lets the target hold null. The overload of AddReturningField that handles it
	/// is selected purely by the delegate's type.
	/// </summary>
	public static InsertQuery<TResult> AddNullableBoolReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, bool?> readField)
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// Enum-named form of the nullable bool returning field, forwarding unchanged.
	/// </summary>
	public static InsertQuery<TResult> AddNullableBoolReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, bool?> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// This term wins over the bool one only when the argument's static type is bool?. A plain bool
	/// variable still binds to the non-nullable overload, because an identity conversion beats the
	/// lifting conversion.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, bool? value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableBool(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Same as the bool? term, but the field is an enum member resolved by the naming's enum
	/// overload.
	/// </summary>
	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, bool? value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableBool(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Registers a byte column. A lambda such as (r, v) =&gt; r.Flag = v gets v typed as byte from
	/// this signature.
	/// </summary>
	public static InsertQuery<TResult> AddByteReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, byte> readField)
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// Enum-named byte returning field, forwarded without changes.
	/// </summary>
	public static InsertQuery<TResult> AddByteReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, byte> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// A byte term is picked only for byte-typed arguments. A literal such as 5 is an int and binds
	/// to the int overload, so callers write (byte)5 to reach OperatorTermByte.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, byte value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermByte(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, byte value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermByte(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Nullable byte returning field, matching the byte? setter type.
	/// </summary>
	public static InsertQuery<TResult> AddNullableByteReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, byte?> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddNullableByteReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, byte?> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// For byte? terms, a bare null literal is ambiguous among all the nullable, string and byte[]
	/// overloads and will not compile. Callers write (byte?)null, or pass a byte? variable, to land
	/// here.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, byte? value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableByte(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Enum-keyed byte? term, built the same way as the string-keyed one above.
	/// </summary>
	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, byte? value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableByte(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Registers a short column read back into the result through readField.
	/// </summary>
	public static InsertQuery<TResult> AddShortReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, short> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddShortReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, short> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// As with byte, a short term needs a short-typed value: (short)7 binds here, while 7 goes to
	/// the int overload.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, short value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermShort(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, short value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermShort(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Nullable short returning field, selected by the short? delegate type.
	/// </summary>
	public static InsertQuery<TResult> AddNullableShortReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, short?> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddNullableShortReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, short?> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// short? term, reached with a short? variable or a cast such as (short?)null.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, short? value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableShort(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, short? value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableShort(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Registers an int column. The delegate's int parameter has to match the setter, so an int?
	/// property needs AddNullableIntReturningField instead.
	/// </summary>
	public static InsertQuery<TResult> AddIntReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, int> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddIntReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, int> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// Unsuffixed integer literals land on this overload. For example, WithTerm("Id", oper, 42)
	/// builds an OperatorTermInt for the aliased, mapped name of "Id".
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, int value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermInt(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, int value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermInt(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Nullable int returning field, for setters that accept null.
	/// </summary>
	public static InsertQuery<TResult> AddNullableIntReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, int?> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddNullableIntReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, int?> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// int? term. An int variable does not reach it, because the non-nullable int overload is the
	/// better match.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, int? value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableInt(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Enum-keyed int? term, following the same resolve, alias and append steps.
	/// </summary>
	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, int? value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableInt(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Registers a long column read back through readField.
	/// </summary>
	public static InsertQuery<TResult> AddLongReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, long> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddLongReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, long> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// A long term needs a long value or an L suffix: 42L binds here, while 42 goes to the int
	/// overload.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, long value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermLong(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, long value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermLong(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Nullable long returning field, chosen by the long? setter type.
	/// </summary>
	public static InsertQuery<TResult> AddNullableLongReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, long?> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddNullableLongReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, long?> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// long? term, reached with a long? variable or an explicit cast.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, long? value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableLong(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, long? value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableLong(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Registers a float column read back into the result.
	/// </summary>
	public static InsertQuery<TResult> AddFloatReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, float> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddFloatReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, float> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// A float term needs an f suffix or a float variable. 1.5 is a double literal and binds to the
	/// double overload instead.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, float value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermFloat(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, float value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermFloat(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Nullable float returning field, for float? setters.
	/// </summary>
	public static InsertQuery<TResult> AddNullableFloatReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, float?> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddNullableFloatReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, float?> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// float? term, built with OperatorTermNullableFloat.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, float? value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableFloat(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, float? value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableFloat(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Registers a double column read back through readField.
	/// </summary>
	public static InsertQuery<TResult> AddDoubleReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, double> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddDoubleReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, double> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// Unsuffixed real literals land here. For example, 2.5 builds an OperatorTermDouble.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, double value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermDouble(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, double value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermDouble(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Nullable double returning field, chosen by the double? delegate type.
	/// </summary>
	public static InsertQuery<TResult> AddNullableDoubleReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, double?> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddNullableDoubleReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, double?> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// double? term, reached only when the value's static type is double?.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, double? value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableDouble(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, double? value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableDouble(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Registers a decimal column read back into the result.
	/// </summary>
	public static InsertQuery<TResult> AddDecimalReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, decimal> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddDecimalReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, decimal> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// A decimal term needs an m suffix or a decimal variable. Without the suffix, 9.99 is a double
	/// and produces an OperatorTermDouble.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, decimal value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermDecimal(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, decimal value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermDecimal(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Nullable decimal returning field, for decimal? setters.
	/// </summary>
	public static InsertQuery<TResult> AddNullableDecimalReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, decimal?> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddNullableDecimalReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, decimal?> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// decimal? term, built with OperatorTermNullableDecimal.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, decimal? value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableDecimal(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, decimal? value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableDecimal(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Registers a string column. string is a reference type, so this file has no separate nullable
	/// string variant.
	/// </summary>
	public static InsertQuery<TResult> AddStringReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, string> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddStringReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, string> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// String term. A string-typed variable that holds null still binds here, because overload
	/// choice uses its static type, unlike a bare null literal.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, string value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermString(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Enum-keyed string term, following the same steps as the string-keyed form.
	/// </summary>
	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, string value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermString(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Registers a DateTime column read back through readField.
	/// </summary>
	public static InsertQuery<TResult> AddDateTimeReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, DateTime> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddDateTimeReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, DateTime> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// DateTime term. The value is handed to OperatorTermDateTime as given, with no conversion in
	/// this method.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, DateTime value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermDateTime(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, DateTime value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermDateTime(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Nullable DateTime returning field, for DateTime? setters.
	/// </summary>
	public static InsertQuery<TResult> AddNullableDateTimeReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, DateTime?> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddNullableDateTimeReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, DateTime?> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// DateTime? term, reached with a DateTime? variable or a cast null.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, DateTime? value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableDateTime(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, DateTime? value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableDateTime(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Registers a Guid column read back into the result.
	/// </summary>
	public static InsertQuery<TResult> AddGuidReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, Guid> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddGuidReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, Guid> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// Guid term, built with OperatorTermGuid from the mapped, aliased field name.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, Guid value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermGuid(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, Guid value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermGuid(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Nullable Guid returning field, selected by the Guid? delegate type.
	/// </summary>
	public static InsertQuery<TResult> AddNullableGuidReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, Guid?> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddNullableGuidReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, Guid?> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// Guid? term. A Guid variable binds to the non-nullable overload instead.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, Guid? value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableGuid(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, Guid? value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermNullableGuid(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Registers a byte[] column. Like string, byte[] is a reference type, so there is no nullable
	/// companion.
	/// </summary>
	public static InsertQuery<TResult> AddByteArrayReturningField<TResult>(this InsertQuery<TResult> query, string name, Action<TResult, byte[]> readField)
	{
		return query.AddReturningField(name, readField);
	}

	public static InsertQuery<TResult> AddByteArrayReturningField<TResult, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, byte[]> readField) where TEnum : Enum
	{
		return query.AddReturningField(name, readField);
	}

	/// <summary>
	/// byte[] term. The array reference itself is passed to OperatorTermByteArray, so changing the
	/// array after this call can change what the term sees.
	/// </summary>
	public static TQuery WithTerm<TQuery>(this TQuery query, string field, Oper oper, byte[] value) where TQuery : InsertQuery
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermByteArray(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}

	/// <summary>
	/// Last enum overload. Every WithTerm pair resolves, aliases and appends the same way, so a new
	/// value type would take one returning-field pair plus one term pair that uses its own
	/// OperatorTerm class.
	/// </summary>
	public static TQuery WithTerm<TQuery, TEnum>(this TQuery query, TEnum field, Oper oper, byte[] value) where TQuery : InsertQuery where TEnum : Enum
	{
		string name = query.Database.Naming.GetName(field);
		query.Where.AddTerm(new OperatorTermByteArray(query, Namings.Naming.GetRawNameWithAlias(query.DataAlias, name), oper, value));
		return query;
	}
}
