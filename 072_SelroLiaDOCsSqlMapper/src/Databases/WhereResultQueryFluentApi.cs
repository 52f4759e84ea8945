/*
 * Extension methods that add one typed comparison term to the WHERE clause of any WhereResultQuery
 * and return that same query so calls can be chained. Each overload turns a column name into text
 * through query.Database.Naming and wraps it, with the operator and value, in an OperatorTerm
 * class chosen by the value's static type. It then passes that term to query.Where.AddTerm. Every
 * value type has four shapes: string field, enum field, string alias plus field, and enum alias
 * plus field. The two single-field shapes add the query's own alias when the query is a
 * TableDMLQuery that has one, while the two alias shapes use only the alias the caller passes. No
 * overload checks its value for null or validates the operator; those go straight to the term.
 */
using System;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public static partial class WhereResultQueryFluentApi
	{
		#region float

		/// <summary>
		/// Single-field overload for float?, which wraps the value in OperatorTermNullableFloat.
		/// The float region has no overload taking a plain float, unlike the double and decimal
		/// regions.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string fieldName, Oper oper, float? value)
			where TQuery : WhereResultQuery
		{
			// The caller's name is converted by the database naming rules before any alias is
			// joined, so the alias is attached to the converted name and not to the raw input.
			fieldName = query.Database.Naming.GetName(fieldName);
			// Only a TableDMLQuery carries an alias. For any other WhereResultQuery, or when Alias
			// is null, the column stays unqualified. The static GetRawNameWithAlias is used
			// because fieldName is already converted, and the alias is passed exactly as stored on
			// the query.
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				fieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);

			// The term is given the query itself as well as the final column name, operator and
			// value. Each call builds a new term object, so two calls on the same field hand two
			// separate terms to AddTerm.
			query.Where.AddTerm(new OperatorTermNullableFloat(query, fieldName, oper, value));

			// The same instance comes back, typed as TQuery rather than WhereResultQuery. A chain
			// such as q.WithValueFieldTerm("A", ...).WithValueFieldTerm("B", ...) therefore adds
			// both terms to one Where and keeps the derived query type.
			return query;
		}

		/// <summary>
		/// Enum-keyed form: the enum value itself goes to Naming.GetName, so that naming object
		/// decides how a member becomes a column name. The Enum constraint rejects non-enum value
		/// types at compile time.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, Oper oper, float? value)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			// A new variable is needed because the parameter is typed TEnum and cannot hold the
			// converted string. From here on the steps match the string overload exactly.
			var rawFieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				rawFieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, rawFieldName);

			query.Where.AddTerm(new OperatorTermNullableFloat(query, rawFieldName, oper, value));

			return query;
		}

		/// <summary>
		/// Explicit-alias form: query.Alias is never read, so on an aliased TableDMLQuery the
		/// passed tableAlias takes its place instead of being added to it. Alias and field go
		/// unconverted into one Naming.GetNameWithAlias call, unlike the single-field path, which
		/// converts the field first and joins the stored alias afterwards.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, Oper oper, float? value)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new OperatorTermNullableFloat(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		/// <summary>
		/// Alias and field may come from two different enum types. Both reach GetNameWithAlias as
		/// enum values, and that method decides how each is turned into text.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, Oper oper, float? value)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new OperatorTermNullableFloat(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		#endregion

		#region double

		/// <summary>
		/// Non-nullable double builds OperatorTermDouble, while the double? overloads further down
		/// build OperatorTermNullableDouble. The static type at the call site picks the term class:
		/// a double variable binds here because an exact type match beats the conversion to
		/// double?.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string fieldName, Oper oper, double value)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				fieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);

			query.Where.AddTerm(new OperatorTermDouble(query, fieldName, oper, value));

			return query;
		}

		/// <summary>
		/// Same steps as the string-named double overload, except that Naming.GetName receives the
		/// enum value.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, Oper oper, double value)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var rawFieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				rawFieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, rawFieldName);

			query.Where.AddTerm(new OperatorTermDouble(query, rawFieldName, oper, value));

			return query;
		}

		/// <summary>
		/// The caller's alias replaces the query alias. On a TableDMLQuery whose Alias is "a",
		/// passing "b" here qualifies the column with "b" only.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, Oper oper, double value)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new OperatorTermDouble(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, Oper oper, double value)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new OperatorTermDouble(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		/// <summary>
		/// A null value is carried into OperatorTermNullableDouble unchanged. This method has no
		/// null branch, so the SQL a null produces depends entirely on that term class.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string fieldName, Oper oper, double? value)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				fieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);

			query.Where.AddTerm(new OperatorTermNullableDouble(query, fieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, Oper oper, double? value)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			// Named rawName rather than rawFieldName, but it plays the same role as in the other
			// enum overloads.
			var rawName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				rawName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, rawName);

			query.Where.AddTerm(new OperatorTermNullableDouble(query, rawName, oper, value));

			return query;
		}

		/// <summary>
		/// Nullable double with an explicit string alias; as in every alias overload, the query's
		/// own Alias is ignored.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, Oper oper, double? value)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new OperatorTermNullableDouble(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, Oper oper, double? value)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new OperatorTermNullableDouble(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		#endregion

		#region decimal

		/// <summary>
		/// The decimal overloads mirror the double ones: a plain decimal builds
		/// OperatorTermDecimal, and decimal? builds OperatorTermNullableDecimal further down.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string fieldName, Oper oper, decimal value)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				fieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);

			query.Where.AddTerm(new OperatorTermDecimal(query, fieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, Oper oper, decimal value)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var rawFieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				rawFieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, rawFieldName);

			query.Where.AddTerm(new OperatorTermDecimal(query, rawFieldName, oper, value));

			return query;
		}

		/// <summary>
		/// The alias and field strings are not converted separately beforehand; GetNameWithAlias
		/// receives both exactly as passed.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, Oper oper, decimal value)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new OperatorTermDecimal(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, Oper oper, decimal value)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new OperatorTermDecimal(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		/// <summary>
		/// Only the value type and term class differ from the plain decimal overload above; name
		/// resolution and alias handling are identical.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string fieldName, Oper oper, decimal? value)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				fieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);

			query.Where.AddTerm(new OperatorTermNullableDecimal(query, fieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, Oper oper, decimal? value)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var rawFieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				rawFieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, rawFieldName);

			query.Where.AddTerm(new OperatorTermNullableDecimal(query, rawFieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, Oper oper, decimal? value)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new OperatorTermNullableDecimal(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, Oper oper, decimal? value)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new OperatorTermNullableDecimal(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		#endregion

		#region string

		/// <summary>
		/// String values use OperatorTermString, and a null string is passed through unchecked. A
		/// bare null literal fits this overload, the byte[] one and every nullable one at once, so
		/// a caller must cast it, e.g. (string)null, for the compiler to choose.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string fieldName, Oper oper, string value)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				fieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);

			query.Where.AddTerm(new OperatorTermString(query, fieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, Oper oper, string value)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var rawFieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				rawFieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, rawFieldName);

			query.Where.AddTerm(new OperatorTermString(query, rawFieldName, oper, value));

			return query;
		}

		/// <summary>
		/// Four-argument form where the first string is the alias and the second the field.
		/// Swapping them still compiles because both are strings, so the argument order must be
		/// kept by the caller.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, Oper oper, string value)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new OperatorTermString(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, Oper oper, string value)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new OperatorTermString(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		#endregion

		#region DateTime
		
		/// <summary>
		/// DateTime values go to OperatorTermDateTime exactly as given. Nothing here adjusts their
		/// Kind or precision.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string fieldName, Oper oper, DateTime value)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				fieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);

			query.Where.AddTerm(new OperatorTermDateTime(query, fieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, Oper oper, DateTime value)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var rawFieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				rawFieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, rawFieldName);

			query.Where.AddTerm(new OperatorTermDateTime(query, rawFieldName, oper, value));

			return query;
		}

		/// <summary>
		/// The string alias form for DateTime follows the same rule as the other alias overloads:
		/// one GetNameWithAlias call, and the query alias is not consulted.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, Oper oper, DateTime value)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new OperatorTermDateTime(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, Oper oper, DateTime value)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new OperatorTermDateTime(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		/// <summary>
		/// DateTime? form using OperatorTermNullableDateTime. A variable typed DateTime binds to
		/// the non-nullable overload above instead, since the identity conversion is preferred over
		/// lifting to DateTime?.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string fieldName, Oper oper, DateTime? value)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				fieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);

			query.Where.AddTerm(new OperatorTermNullableDateTime(query, fieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, Oper oper, DateTime? value)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var rawFieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				rawFieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, rawFieldName);

			query.Where.AddTerm(new OperatorTermNullableDateTime(query, rawFieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, Oper oper, DateTime? value)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new OperatorTermNullableDateTime(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, Oper oper, DateTime? value)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new OperatorTermNullableDateTime(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		#endregion

		#region Guid

		/// <summary>
		/// Guid comparisons use OperatorTermGuid, with the same name conversion and optional
		/// query-alias prefix as the other single-field overloads.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string fieldName, Oper oper, Guid value)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				fieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);

			query.Where.AddTerm(new OperatorTermGuid(query, fieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, Oper oper, Guid value)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var rawFieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				rawFieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, rawFieldName);

			query.Where.AddTerm(new OperatorTermGuid(query, rawFieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, Oper oper, Guid value)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new OperatorTermGuid(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, Oper oper, Guid value)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new OperatorTermGuid(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		/// <summary>
		/// Guid? form. A Guid? variable that holds null binds here without ambiguity, because its
		/// static type, not its runtime value, drives overload resolution.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string fieldName, Oper oper, Guid? value)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				fieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);

			query.Where.AddTerm(new OperatorTermNullableGuid(query, fieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, Oper oper, Guid? value)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var rawFieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				rawFieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, rawFieldName);

			query.Where.AddTerm(new OperatorTermNullableGuid(query, rawFieldName, oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, Oper oper, Guid? value)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new OperatorTermNullableGuid(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, Oper oper, Guid? value)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new OperatorTermNullableGuid(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		#endregion

		#region byte[]

		/// <summary>
		/// byte[] values go to OperatorTermByteArray. This method passes the array reference itself
		/// and makes no copy, and it does not check for null or an empty array.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string fieldName, Oper oper, byte[] value)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				fieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);

			query.Where.AddTerm(new OperatorTermByteArray(query, fieldName, oper, value));

			return query;
		}

		/// <summary>
		/// Enum-named byte[] form: converts the field via GetName, then applies the TableDMLQuery
		/// alias if one is set.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, Oper oper, byte[] value)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var rawFieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
				rawFieldName = Naming.GetRawNameWithAlias(tableDMLQuery.Alias, rawFieldName);

			query.Where.AddTerm(new OperatorTermByteArray(query, rawFieldName, oper, value));

			return query;
		}

		/// <summary>
		/// Explicit-alias byte[] form; as in the other alias overloads, query.Alias is ignored.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, Oper oper, byte[] value)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new OperatorTermByteArray(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		/// <summary>
		/// Enum alias and enum field are resolved together by GetNameWithAlias, and the value is
		/// wrapped in OperatorTermByteArray like the other byte[] overloads.
		/// </summary>
		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, Oper oper, byte[] value)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new OperatorTermByteArray(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), oper, value));

			return query;
		}

		#endregion
	}
}
