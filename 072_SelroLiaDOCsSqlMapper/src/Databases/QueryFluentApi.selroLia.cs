/*
 * Adds typed comparison terms to the WHERE clause of a query through chained extension methods,
 * with one overload set per value type from Boolean through Single and nullable variants for every
 * type except Single. Each overload turns the field reference into a column-name string, wraps
 * that string with the operator and the value in the matching OperatorTerm class, and appends it
 * to query.Where. It then returns the same query as TQuery, so chaining keeps the concrete query
 * type. Overloads that take only a field name run it through the database's Naming, then pass it
 * to the static GetRawNameWithAlias only when the query is a TableDMLQuery with a non-null Alias.
 * Overloads that take an explicit table alias hand both parts to Naming.GetNameWithAlias and never
 * read the query's own Alias.
 */
using System;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{

public static partial class WhereResultQueryFluentApi
	{
		#region Регион Boolean

		/// <summary>
		/// Field named by a string. The name is converted before any alias is attached, so the
		/// alias is joined to the converted column name, while the alias itself is passed exactly
		/// as stored on the query. Example: on a TableDMLQuery whose Alias is "t", fieldName first
		/// goes through GetName, and that result plus "t" go to GetRawNameWithAlias. If Alias is
		/// null, or the query is some other WhereResultQuery, the converted name is used alone.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String fieldName,
			Oper oper, Boolean value) where TQuery : WhereResultQuery
		{
			// Reassigns the parameter, so from here on fieldName holds the name returned by Naming
			// rather than what the caller passed.
			fieldName = query.Database.Naming.GetName(fieldName);
			// The as cast yields null for any query that is not a TableDMLQuery, which skips the
			// alias step instead of throwing.
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				// Both checks are needed: a TableDMLQuery without an alias keeps the unqualified
				// name.
				if (tableQueryQuery.Alias != null)
					fieldName = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldName);
			}
			// Builds a new OperatorTermBool from the resolved name, the operator and the value,
			// and hands it to query.Where.AddTerm. The term also receives the query itself.
			query.Where.AddTerm(new Queries.OperatorTermBool(query, fieldName, oper, value));
			// Returning the argument typed as TQuery, rather than as WhereResultQuery, lets the
			// caller keep chaining calls that only its own query class offers.
			return query;
		}

		/// <summary>
		/// The enum member itself goes to Naming.GetName, which yields the string used from here
		/// on. A separate local holds that string because the parameter is typed TEnum. The alias
		/// step that follows matches the string overload.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName,
			Oper oper, Boolean value) where TQuery : WhereResultQuery where TEnum : Enum
		{
			var fieldNameStr = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldNameStr = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldNameStr);
			}
			// Same term class as the string overload, so only the source of the name differs
			// between the two.
			query.Where.AddTerm(new Queries.OperatorTermBool(query, fieldNameStr, oper, value));
			return query;
		}

		/// <summary>
		/// The caller's tableAlias is used and the query's own Alias is not read, so on an aliased
		/// TableDMLQuery the caller must pass the alias the query actually uses. Both parts go to
		/// the instance GetNameWithAlias, unlike the single-name overloads, which call GetName and
		/// then the static GetRawNameWithAlias.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String tableAlias,
			String fieldName, Oper oper, Boolean value) where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new Queries.OperatorTermBool(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Here both the table alias and the field are enum members. Each generic parameter is
		/// constrained to Enum separately, so the two may be different enum types.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias,
			TEnum2 fieldName, Oper oper, Boolean value) where TQuery : WhereResultQuery
			where TEnum1 : Enum where TEnum2 : Enum
		{
			query.Where.AddTerm(new Queries.OperatorTermBool(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		#endregion

		#region Регион Nullable<Boolean>

		/// <summary>
		/// Nullable Boolean counterpart of the string-name overload. Name resolution and the alias
		/// step are identical, and the value goes unchanged into OperatorTermNullableBool,
		/// including when it has no value.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String fieldName,
			Oper oper, Boolean? value) where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldName = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new Queries.OperatorTermNullableBool(query, fieldName, oper, value));
			return query;
		}

		/// <summary>
		/// Enum field with a nullable Boolean value; the name is resolved the same way as in the
		/// non-nullable enum overload.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName,
			Oper oper, Boolean? value) where TQuery : WhereResultQuery where TEnum : Enum
		{
			var fieldNameStr = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldNameStr = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldNameStr);
			}
			query.Where.AddTerm(new Queries.OperatorTermNullableBool(query, fieldNameStr, oper, value));
			return query;
		}

		/// <summary>
		/// Caller-supplied alias with a nullable Boolean; as in the other explicit-alias overloads,
		/// the query's Alias is ignored.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String tableAlias,
			String fieldName, Oper oper, Boolean? value) where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new Queries.OperatorTermNullableBool(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Two enum references with a nullable Boolean value, combined in one GetNameWithAlias
		/// call.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias,
			TEnum2 fieldName, Oper oper, Boolean? value) where TQuery : WhereResultQuery
			where TEnum1 : Enum where TEnum2 : Enum
		{
			query.Where.AddTerm(new Queries.OperatorTermNullableBool(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		#endregion

		#region Регион Byte

		/// <summary>
		/// A Byte argument binds here exactly. An unsuffixed literal such as 5 is an Int32
		/// constant, so it binds to the Int32 overload instead, since that identity match beats the
		/// constant conversion to Byte.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String fieldName,
			Oper oper, Byte value) where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldName = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldName);
			}
			// The term class follows the value type: Byte maps to OperatorTermByte, and the
			// nullable region below uses OperatorTermNullableByte.
			query.Where.AddTerm(new Queries.OperatorTermByte(query, fieldName, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName,
			Oper oper, Byte value) where TQuery : WhereResultQuery where TEnum : Enum
		{
			// The enum member is converted by Naming.GetName before the query's alias, if any, is
			// joined to it.
			var fieldNameStr = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldNameStr = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldNameStr);
			}
			query.Where.AddTerm(new Queries.OperatorTermByte(query, fieldNameStr, oper, value));
			return query;
		}

		/// <summary>
		/// Both the alias and the field are strings. GetNameWithAlias builds the column reference
		/// in one step for a Byte comparison.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String tableAlias,
			String fieldName, Oper oper, Byte value) where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new Queries.OperatorTermByte(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum alias and enum field for a Byte value; the query's own Alias plays no part.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias,
			TEnum2 fieldName, Oper oper, Byte value) where TQuery : WhereResultQuery
			where TEnum1 : Enum where TEnum2 : Enum
		{
			query.Where.AddTerm(new Queries.OperatorTermByte(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		#endregion

		#region Регион Nullable<Byte>

		/// <summary>
		/// A Byte? variable binds here. A plain Byte argument prefers the non-nullable overload
		/// above, because an identity conversion is better than wrapping the value in a nullable.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String fieldName,
			Oper oper, Byte? value) where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldName = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new Queries.OperatorTermNullableByte(query, fieldName, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName,
			Oper oper, Byte? value) where TQuery : WhereResultQuery where TEnum : Enum
		{
			// The enum field is resolved to a string first, then qualified only on an aliased
			// TableDMLQuery.
			var fieldNameStr = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldNameStr = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldNameStr);
			}
			query.Where.AddTerm(new Queries.OperatorTermNullableByte(query, fieldNameStr, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String tableAlias,
			String fieldName, Oper oper, Byte? value) where TQuery : WhereResultQuery
		{
			// The caller's alias and field are combined by GetNameWithAlias for a nullable Byte
			// term.
			query.Where.AddTerm(new Queries.OperatorTermNullableByte(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Two enum references for a nullable Byte comparison; no alias is taken from the query.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias,
			TEnum2 fieldName, Oper oper, Byte? value) where TQuery : WhereResultQuery
			where TEnum1 : Enum where TEnum2 : Enum
		{
			query.Where.AddTerm(new Queries.OperatorTermNullableByte(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		#endregion

		#region Регион Int16

		/// <summary>
		/// Int16 values are stored in OperatorTermShort. A short variable binds here exactly. A
		/// non-constant int has no implicit conversion to Int16, so it picks the Int32 overload.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String fieldName,
			Oper oper, Int16 value) where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldName = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldName);
			}
			// The name passed here is already converted and, when the query carries an alias,
			// joined with it.
			query.Where.AddTerm(new Queries.OperatorTermShort(query, fieldName, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName,
			Oper oper, Int16 value) where TQuery : WhereResultQuery where TEnum : Enum
		{
			// Enum field for an Int16 value, resolved through Naming before the optional alias
			// step.
			var fieldNameStr = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldNameStr = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldNameStr);
			}
			query.Where.AddTerm(new Queries.OperatorTermShort(query, fieldNameStr, oper, value));
			return query;
		}

		/// <summary>
		/// Explicit string alias for an Int16 comparison; this path does not consult the query's
		/// Alias.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String tableAlias,
			String fieldName, Oper oper, Int16 value) where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new Queries.OperatorTermShort(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Both parts are enum members, for an Int16 value.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias,
			TEnum2 fieldName, Oper oper, Int16 value) where TQuery : WhereResultQuery
			where TEnum1 : Enum where TEnum2 : Enum
		{
			query.Where.AddTerm(new Queries.OperatorTermShort(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		#endregion

		#region Регион Nullable<Int16>

		/// <summary>
		/// Int16? counterpart, stored as OperatorTermNullableShort. A short? argument binds here
		/// before any wider nullable overload because it is an exact match.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String fieldName,
			Oper oper, Int16? value) where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldName = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new Queries.OperatorTermNullableShort(query, fieldName, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName,
			Oper oper, Int16? value) where TQuery : WhereResultQuery where TEnum : Enum
		{
			// The enum name is converted first, so the alias is joined to the converted name.
			var fieldNameStr = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldNameStr = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldNameStr);
			}
			query.Where.AddTerm(new Queries.OperatorTermNullableShort(query, fieldNameStr, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String tableAlias,
			String fieldName, Oper oper, Int16? value) where TQuery : WhereResultQuery
		{
			// The caller's alias and field go to GetNameWithAlias for a nullable Int16 term.
			query.Where.AddTerm(new Queries.OperatorTermNullableShort(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias,
			TEnum2 fieldName, Oper oper, Int16? value) where TQuery : WhereResultQuery
			where TEnum1 : Enum where TEnum2 : Enum
		{
			query.Where.AddTerm(new Queries.OperatorTermNullableShort(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		#endregion

		#region Регион Int32

		/// <summary>
		/// Int32 values are stored as OperatorTermInt. Unsuffixed integer literals that fit in
		/// Int32 land here: passing 100000 selects this overload, while 5000000000 is typed long
		/// and selects the Int64 overload.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String fieldName,
			Oper oper, Int32 value) where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldName = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldName);
			}
			// The resolved name, the operator and the Int32 value become a single OperatorTermInt
			// appended to the WHERE clause.
			query.Where.AddTerm(new Queries.OperatorTermInt(query, fieldName, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName,
			Oper oper, Int32 value) where TQuery : WhereResultQuery where TEnum : Enum
		{
			// Enum field for an Int32 value; same resolution order as the string version.
			var fieldNameStr = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldNameStr = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldNameStr);
			}
			query.Where.AddTerm(new Queries.OperatorTermInt(query, fieldNameStr, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String tableAlias,
			String fieldName, Oper oper, Int32 value) where TQuery : WhereResultQuery
		{
			// Explicit alias for an Int32 comparison; the query's Alias is not read.
			query.Where.AddTerm(new Queries.OperatorTermInt(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias,
			TEnum2 fieldName, Oper oper, Int32 value) where TQuery : WhereResultQuery
			where TEnum1 : Enum where TEnum2 : Enum
		{
			query.Where.AddTerm(new Queries.OperatorTermInt(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		#endregion

		#region Регион Nullable<Int32>

		/// <summary>
		/// Int32? counterpart, stored as OperatorTermNullableInt. An int? variable binds here,
		/// while a short? argument, though convertible, binds to the Int16? overload as its exact
		/// match.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String fieldName,
			Oper oper, Int32? value) where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldName = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new Queries.OperatorTermNullableInt(query, fieldName, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName,
			Oper oper, Int32? value) where TQuery : WhereResultQuery where TEnum : Enum
		{
			// The enum member becomes a string through Naming, then gets the query's alias only on
			// an aliased TableDMLQuery.
			var fieldNameStr = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldNameStr = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldNameStr);
			}
			query.Where.AddTerm(new Queries.OperatorTermNullableInt(query, fieldNameStr, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String tableAlias,
			String fieldName, Oper oper, Int32? value) where TQuery : WhereResultQuery
		{
			// String alias and field for a nullable Int32 term.
			query.Where.AddTerm(new Queries.OperatorTermNullableInt(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias,
			TEnum2 fieldName, Oper oper, Int32? value) where TQuery : WhereResultQuery
			where TEnum1 : Enum where TEnum2 : Enum
		{
			// Enum alias and enum field for a nullable Int32 term.
			query.Where.AddTerm(new Queries.OperatorTermNullableInt(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		#endregion

		#region Регион Int64

		/// <summary>
		/// Int64 values are stored as OperatorTermLong. Long variables and literals with the L
		/// suffix bind here, while an Int32 argument stops at the Int32 overload first.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String fieldName,
			Oper oper, Int64 value) where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldName = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new Queries.OperatorTermLong(query, fieldName, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName,
			Oper oper, Int64 value) where TQuery : WhereResultQuery where TEnum : Enum
		{
			// Enum field for an Int64 value, converted before any alias is joined.
			var fieldNameStr = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldNameStr = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldNameStr);
			}
			query.Where.AddTerm(new Queries.OperatorTermLong(query, fieldNameStr, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String tableAlias,
			String fieldName, Oper oper, Int64 value) where TQuery : WhereResultQuery
		{
			// Explicit alias for an Int64 comparison, independent of the query's Alias.
			query.Where.AddTerm(new Queries.OperatorTermLong(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias,
			TEnum2 fieldName, Oper oper, Int64 value) where TQuery : WhereResultQuery
			where TEnum1 : Enum where TEnum2 : Enum
		{
			query.Where.AddTerm(new Queries.OperatorTermLong(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		#endregion

		#region Регион Nullable<Int64>

		/// <summary>
		/// Int64? counterpart, stored as OperatorTermNullableLong. It receives long? arguments,
		/// which do not convert to any narrower nullable overload.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String fieldName,
			Oper oper, Int64? value) where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldName = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new Queries.OperatorTermNullableLong(query, fieldName, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName,
			Oper oper, Int64? value) where TQuery : WhereResultQuery where TEnum : Enum
		{
			// The enum name resolves through Naming and then through the query's alias when one is
			// set.
			var fieldNameStr = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldNameStr = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldNameStr);
			}
			query.Where.AddTerm(new Queries.OperatorTermNullableLong(query, fieldNameStr, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String tableAlias,
			String fieldName, Oper oper, Int64? value) where TQuery : WhereResultQuery
		{
			// String alias and field for a nullable Int64 term.
			query.Where.AddTerm(new Queries.OperatorTermNullableLong(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias,
			TEnum2 fieldName, Oper oper, Int64? value) where TQuery : WhereResultQuery
			where TEnum1 : Enum where TEnum2 : Enum
		{
			query.Where.AddTerm(new Queries.OperatorTermNullableLong(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		#endregion

		#region Регион Single

		/// <summary>
		/// Single values are stored as OperatorTermFloat. A float literal needs the f suffix, such
		/// as 1.5f; an unsuffixed 1.5 is a double and has no implicit conversion to Single.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String fieldName,
			Oper oper, Single value) where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldName = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new Queries.OperatorTermFloat(query, fieldName, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName,
			Oper oper, Single value) where TQuery : WhereResultQuery where TEnum : Enum
		{
			// Enum field for a Single value; the name is converted before the optional alias step,
			// as in the other enum overloads.
			var fieldNameStr = query.Database.Naming.GetName(fieldName);
			Queries.TableDMLQuery tableQueryQuery = query as Queries.TableDMLQuery;
			if (tableQueryQuery != null)
			{
				if (tableQueryQuery.Alias != null)
					fieldNameStr = Namings.Naming.GetRawNameWithAlias(tableQueryQuery.Alias, fieldNameStr);
			}
			query.Where.AddTerm(new Queries.OperatorTermFloat(query, fieldNameStr, oper, value));
			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, String tableAlias,
			String fieldName, Oper oper, Single value) where TQuery : WhereResultQuery
		{
			// Explicit string alias for a Single comparison; the query's Alias is not consulted.
			query.Where.AddTerm(new Queries.OperatorTermFloat(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		/// <summary>
		/// Enum alias and enum field for a Single value, combined by GetNameWithAlias into the
		/// column reference.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias,
			TEnum2 fieldName, Oper oper, Single value) where TQuery : WhereResultQuery
			where TEnum1 : Enum where TEnum2 : Enum
		{
			query.Where.AddTerm(new Queries.OperatorTermFloat(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));
			return query;
		}

		#endregion

	}

}
