/*
 * Extension methods that configure a multi-row insert query in two ways: registering columns whose
 * values come back after the insert, and adding typed filter terms to the query's Where clause.
 * The registration methods pair a column name, given as a string or an enum member, with a
 * callback typed to that column's value and pass both to the query's generic AddReturningField.
 * The term methods first resolve the field through the query's database naming, then prefix the
 * query's data alias. They then wrap the name, operator and value in the term class that matches
 * the value's static type and add it to the query's Where. Every method returns the query it was
 * given, so calls chain. The query's Database, and therefore its Naming, must already be available
 * when a term is added.
 */
using System;

using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Each region covers one value type and holds four members: a string-named and an enum-named
	/// returning-field registration, then a string-named and an enum-named WithTerm. Only the value
	/// type and the term class differ between regions, so a new type is added by copying a region
	/// and changing both.
	/// </summary>
	public static class MultiInsertQueryDtoFieldFluentApi
	{
		#region Bool
		/// <summary>
		/// The callback's second parameter fixes the column's CLR type as bool through the generic
		/// argument to AddReturningField. The return type is MultiInsertQuery&lt;TResult&gt;, so a
		/// caller holding a more derived query type gets back the base generic type when chaining.
		/// </summary>
		public static MultiInsertQuery<TResult> AddBoolReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, bool> readField) =>
				query.AddReturningField<TResult, bool>(name, readField);

		/// <summary>
		/// Same as the string overload, but the column is named by an enum member. TEnum is
		/// forwarded as a third generic argument, so turning the member into a column name happens
		/// inside AddReturningField rather than here.
		/// </summary>
		public static MultiInsertQuery<TResult> AddBoolReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, bool> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, bool, TEnum>(name, readField);

		/// <summary>
		/// TQuery is constrained to the non-generic MultiInsertQuery and returned unchanged, so
		/// chaining keeps the caller's exact query type. Compare the returning-field methods, which
		/// fall back to MultiInsertQuery&lt;TResult&gt;.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, bool value)
			where TQuery : MultiInsertQuery
		{
			// The caller's logical field name goes through the database's naming convention first.
			// The term therefore receives the database's column name, not the raw argument.
			string fieldName = query.Database.Naming.GetName(field);
			// The alias is read from query.DataAlias while this method runs and is combined with
			// the resolved name by the static Naming helper. The term is built with a reference to
			// the query itself, and the value passes to OperatorTermBool unchanged.
			query.Where.AddTerm(new OperatorTermBool(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			// Returning the same instance lets further WithTerm calls add more terms to the same
			// Where. Each call adds a term and does not replace earlier ones.
			return query;
		}

		/// <summary>
		/// The field is an enum member rather than a string. The lookup, alias and term steps are
		/// otherwise the same as the string overload.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, bool value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			// Here GetName receives the enum member itself. The name it yields is then aliased
			// exactly as a string field would be.
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermBool(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Nullable bool
		/// <summary>
		/// Registers a returning column whose callback accepts bool?, so a returned value can reach
		/// TResult without being forced to true or false.
		/// </summary>
		public static MultiInsertQuery<TResult> AddNullableBoolReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, bool?> readField) =>
				query.AddReturningField<TResult, bool?>(name, readField);

		public static MultiInsertQuery<TResult> AddNullableBoolReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, bool?> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, bool?, TEnum>(name, readField);

		/// <summary>
		/// The value may be null, and it is passed as is to OperatorTermNullableBool. How that term
		/// renders a null comparison is decided by that class, not here.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, bool? value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			// Only the term class differs from the non-nullable bool path. Name resolution and
			// aliasing are identical.
			query.Where.AddTerm(new OperatorTermNullableBool(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, bool? value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableBool(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Byte
		/// <summary>
		/// Registers a returning column read as byte. The callback type is what selects the byte
		/// variant of AddReturningField.
		/// </summary>
		public static MultiInsertQuery<TResult> AddByteReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, byte> readField) =>
				query.AddReturningField<TResult, byte>(name, readField);

		public static MultiInsertQuery<TResult> AddByteReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, byte> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, byte, TEnum>(name, readField);

		/// <summary>
		/// C# overload resolution picks the term class from the value's static type. A plain
		/// literal 7 is an int and reaches OperatorTermInt, so a byte column compared to a literal
		/// needs (byte)7 to land here.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, byte value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermByte(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named variant of the byte term. The same cast rule applies, because the value
		/// parameter, not the field, decides the overload.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, byte value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermByte(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Nullable byte
		/// <summary>
		/// Returning column read as byte?, for a column whose returned value may be null.
		/// </summary>
		public static MultiInsertQuery<TResult> AddNullableByteReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, byte?> readField) =>
				query.AddReturningField<TResult, byte?>(name, readField);

		public static MultiInsertQuery<TResult> AddNullableByteReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, byte?> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, byte?, TEnum>(name, readField);

		/// <summary>
		/// A byte? argument, for example a (byte?)3 or a nullable byte variable, selects
		/// OperatorTermNullableByte. A bare null literal does not, because it also converts to
		/// every other nullable and reference value type in this class.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, byte? value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableByte(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named variant of the nullable byte term. Resolution and aliasing follow the string
		/// overload exactly.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, byte? value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableByte(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Short
		/// <summary>
		/// Returning column read as short. The callback's parameter type picks AddReturningField's
		/// short instantiation.
		/// </summary>
		public static MultiInsertQuery<TResult> AddShortReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, short> readField) =>
				query.AddReturningField<TResult, short>(name, readField);

		public static MultiInsertQuery<TResult> AddShortReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, short> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, short, TEnum>(name, readField);

		/// <summary>
		/// As with byte, a literal such as 300 is an int and goes to the int overload. Writing
		/// (short)300 or passing a short variable reaches OperatorTermShort.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, short value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermShort(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named short term. The enum member is resolved by the database naming before
		/// aliasing.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, short value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermShort(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Nullable short
		/// <summary>
		/// Returning column read as short?, so a null returned value reaches the callback as null.
		/// </summary>
		public static MultiInsertQuery<TResult> AddNullableShortReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, short?> readField) =>
				query.AddReturningField<TResult, short?>(name, readField);

		public static MultiInsertQuery<TResult> AddNullableShortReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, short?> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, short?, TEnum>(name, readField);

		/// <summary>
		/// A short? argument selects OperatorTermNullableShort. The value, null or not, is handed
		/// over untouched.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, short? value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableShort(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named variant of the nullable short term, otherwise identical to the string form.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, short? value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableShort(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Int
		/// <summary>
		/// Returning column read as int.
		/// </summary>
		public static MultiInsertQuery<TResult> AddIntReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, int> readField) =>
				query.AddReturningField<TResult, int>(name, readField);

		public static MultiInsertQuery<TResult> AddIntReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, int> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, int, TEnum>(name, readField);

		/// <summary>
		/// An unsuffixed integer literal such as 42 has type int, and the identity conversion beats
		/// the long, float, double, decimal and int? candidates. So WithTerm(q, "Id", op, 42)
		/// resolves here and builds OperatorTermInt.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, int value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermInt(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named int term. The same literal rule applies because only the value parameter
		/// decides among the typed overloads.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, int value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermInt(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Nullable int
		/// <summary>
		/// Returning column read as int?.
		/// </summary>
		public static MultiInsertQuery<TResult> AddNullableIntReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, int?> readField) =>
				query.AddReturningField<TResult, int?>(name, readField);

		public static MultiInsertQuery<TResult> AddNullableIntReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, int?> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, int?, TEnum>(name, readField);

		/// <summary>
		/// Chosen for an int? argument. Passing an int variable would instead pick the exact int
		/// overload above, so the nullable term is used only when the static type is int?.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, int? value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableInt(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named nullable int term. Name lookup and aliasing work as in the string version.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, int? value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableInt(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Long
		/// <summary>
		/// Returning column read as long.
		/// </summary>
		public static MultiInsertQuery<TResult> AddLongReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, long> readField) =>
				query.AddReturningField<TResult, long>(name, readField);

		public static MultiInsertQuery<TResult> AddLongReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, long> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, long, TEnum>(name, readField);

		/// <summary>
		/// A literal needs the L suffix to get here: 5 picks the int overload, while 5L or a long
		/// variable picks OperatorTermLong.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, long value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermLong(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named long term, with the same suffix rule for literals.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, long value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermLong(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Nullable long
		/// <summary>
		/// Returning column read as long?.
		/// </summary>
		public static MultiInsertQuery<TResult> AddNullableLongReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, long?> readField) =>
				query.AddReturningField<TResult, long?>(name, readField);

		public static MultiInsertQuery<TResult> AddNullableLongReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, long?> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, long?, TEnum>(name, readField);

		/// <summary>
		/// Reached by a long? argument. The value is forwarded unchanged to
		/// OperatorTermNullableLong.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, long? value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableLong(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named nullable long term.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, long? value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableLong(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Float
		/// <summary>
		/// Returning column read as float.
		/// </summary>
		public static MultiInsertQuery<TResult> AddFloatReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, float> readField) =>
				query.AddReturningField<TResult, float>(name, readField);

		public static MultiInsertQuery<TResult> AddFloatReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, float> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, float, TEnum>(name, readField);

		/// <summary>
		/// Needs a float-typed value, for example 1.5f. The literal 1.5 is a double and resolves to
		/// the double overload instead.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, float value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermFloat(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named float term. The f suffix rule for literals is the same.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, float value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermFloat(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Nullable float
		/// <summary>
		/// Returning column read as float?.
		/// </summary>
		public static MultiInsertQuery<TResult> AddNullableFloatReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, float?> readField) =>
				query.AddReturningField<TResult, float?>(name, readField);

		public static MultiInsertQuery<TResult> AddNullableFloatReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, float?> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, float?, TEnum>(name, readField);

		/// <summary>
		/// Reached by a float? argument. Nothing is converted or checked before it is passed to
		/// OperatorTermNullableFloat.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, float? value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableFloat(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named nullable float term.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, float? value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableFloat(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Double
		/// <summary>
		/// Returning column read as double.
		/// </summary>
		public static MultiInsertQuery<TResult> AddDoubleReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, double> readField) =>
				query.AddReturningField<TResult, double>(name, readField);

		public static MultiInsertQuery<TResult> AddDoubleReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, double> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, double, TEnum>(name, readField);

		/// <summary>
		/// An unsuffixed decimal-point literal such as 2.5 is a double, so it lands here and builds
		/// OperatorTermDouble.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, double value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermDouble(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named double term. Resolution and aliasing match the string overload.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, double value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermDouble(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Nullable double
		/// <summary>
		/// Returning column read as double?.
		/// </summary>
		public static MultiInsertQuery<TResult> AddNullableDoubleReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, double?> readField) =>
				query.AddReturningField<TResult, double?>(name, readField);

		public static MultiInsertQuery<TResult> AddNullableDoubleReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, double?> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, double?, TEnum>(name, readField);

		/// <summary>
		/// Reached by a double? argument. A plain double picks the exact double overload instead.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, double? value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableDouble(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named nullable double term.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, double? value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableDouble(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Decimal
		/// <summary>
		/// Returning column read as decimal.
		/// </summary>
		public static MultiInsertQuery<TResult> AddDecimalReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, decimal> readField) =>
				query.AddReturningField<TResult, decimal>(name, readField);

		public static MultiInsertQuery<TResult> AddDecimalReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, decimal> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, decimal, TEnum>(name, readField);

		/// <summary>
		/// Needs the m suffix or a decimal variable. 2.5m resolves here, while 2.5 would build a
		/// double term and 2 an int term.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, decimal value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermDecimal(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named decimal term, with the same suffix rule.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, decimal value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermDecimal(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Nullable decimal
		/// <summary>
		/// Returning column read as decimal?.
		/// </summary>
		public static MultiInsertQuery<TResult> AddNullableDecimalReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, decimal?> readField) =>
				query.AddReturningField<TResult, decimal?>(name, readField);

		public static MultiInsertQuery<TResult> AddNullableDecimalReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, decimal?> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, decimal?, TEnum>(name, readField);

		/// <summary>
		/// Reached by a decimal? argument. The value is forwarded unchanged to
		/// OperatorTermNullableDecimal.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, decimal? value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableDecimal(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named nullable decimal term.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, decimal? value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableDecimal(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region String
		/// <summary>
		/// Returning column read as string. string is a reference type, so the callback may receive
		/// null without a nullable wrapper.
		/// </summary>
		public static MultiInsertQuery<TResult> AddStringReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, string> readField) =>
				query.AddReturningField<TResult, string>(name, readField);

		public static MultiInsertQuery<TResult> AddStringReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, string> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, string, TEnum>(name, readField);

		/// <summary>
		/// Here both the field and the value are strings. A null value must be typed as string, for
		/// example (string)null, because a bare null also matches the nullable and byte[]
		/// overloads.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, string value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermString(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named string term. Because the field is an enum, this overload cannot be confused
		/// with the string-field one even when the value is a string.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, string value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermString(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region DateTime
		/// <summary>
		/// Returning column read as DateTime.
		/// </summary>
		public static MultiInsertQuery<TResult> AddDateTimeReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, DateTime> readField) =>
				query.AddReturningField<TResult, DateTime>(name, readField);

		public static MultiInsertQuery<TResult> AddDateTimeReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, DateTime> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, DateTime, TEnum>(name, readField);

		/// <summary>
		/// Reached by a DateTime argument. The value is passed as is to OperatorTermDateTime.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, DateTime value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermDateTime(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named DateTime term.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, DateTime value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermDateTime(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Nullable datetime
		/// <summary>
		/// Returning column read as DateTime?.
		/// </summary>
		public static MultiInsertQuery<TResult> AddNullableDateTimeReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, DateTime?> readField) =>
				query.AddReturningField<TResult, DateTime?>(name, readField);

		public static MultiInsertQuery<TResult> AddNullableDateTimeReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, DateTime?> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, DateTime?, TEnum>(name, readField);

		/// <summary>
		/// Reached by a DateTime? argument. A plain DateTime variable selects the non-nullable
		/// overload instead.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, DateTime? value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableDateTime(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named nullable DateTime term.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, DateTime? value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableDateTime(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Guid
		/// <summary>
		/// Returning column read as Guid.
		/// </summary>
		public static MultiInsertQuery<TResult> AddGuidReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, Guid> readField) =>
				query.AddReturningField<TResult, Guid>(name, readField);

		public static MultiInsertQuery<TResult> AddGuidReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, Guid> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, Guid, TEnum>(name, readField);

		/// <summary>
		/// Reached by a Guid argument. The value goes unchanged into OperatorTermGuid.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, Guid value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermGuid(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named Guid term. Name resolution and aliasing are the same as the string form.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, Guid value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermGuid(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region Nullable Guid
		/// <summary>
		/// Returning column read as Guid?.
		/// </summary>
		public static MultiInsertQuery<TResult> AddNullableGuidReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, Guid?> readField) =>
				query.AddReturningField<TResult, Guid?>(name, readField);

		public static MultiInsertQuery<TResult> AddNullableGuidReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, Guid?> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, Guid?, TEnum>(name, readField);

		/// <summary>
		/// Reached by a Guid? argument. Null is forwarded to OperatorTermNullableGuid like any
		/// other value.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, Guid? value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableGuid(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named nullable Guid term.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, Guid? value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermNullableGuid(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion

		#region ByteArray
		/// <summary>
		/// Returning column read as byte[]. The array reference is what reaches the callback.
		/// </summary>
		public static MultiInsertQuery<TResult> AddByteArrayReturningField<TResult>(
			this MultiInsertQuery<TResult> query,
			string name, Action<TResult, byte[]> readField) =>
				query.AddReturningField<TResult, byte[]>(name, readField);

		public static MultiInsertQuery<TResult> AddByteArrayReturningField<TResult, TEnum>(
			this MultiInsertQuery<TResult> query,
			TEnum name, Action<TResult, byte[]> readField)
			where TEnum : Enum =>
				query.AddReturningField<TResult, byte[], TEnum>(name, readField);

		/// <summary>
		/// Reached by a byte[] argument. The array reference, not a copy made here, is passed to
		/// OperatorTermByteArray, and a null needs a (byte[]) cast to pick this overload.
		/// </summary>
		public static TQuery WithTerm<TQuery>(
			this TQuery query, string field, Oper oper, byte[] value)
			where TQuery : MultiInsertQuery
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermByteArray(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum-named byte array term. It finishes the set of typed terms, each of which resolves,
		/// aliases and adds its term in the same order.
		/// </summary>
		public static TQuery WithTerm<TQuery, TEnum>(
			this TQuery query, TEnum field, Oper oper, byte[] value)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			string fieldName = query.Database.Naming.GetName(field);
			query.Where.AddTerm(new OperatorTermByteArray(query, Naming.GetRawNameWithAlias(query.DataAlias,
			   fieldName), oper, value));
			return query;
		}

		#endregion
	}
}
