/*
 * Extension overloads that bring the many ways of naming a field (table and name, ParameterInfo,
 * enum, ParameterGroup) and the many value types into the few core TermBlock.AddOneOfTerm calls.
 * Each resolves the field through the query's Field methods and picks a ParameterTypeId from the
 * element type: int gives Int, long gives BigInt, Guid gives UniqueIdentifier and string gives
 * VarChar. Each returns the OneOfTerm that the core call creates. Subquery overloads pass a Query
 * in place of a value list and a type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database
{
	public static class TermBlockAddOneOfTermExtensions
	{
		/// <summary>
		/// Values are untyped here, so the caller states the parameter type explicitly.
		/// </summary>
		public static OneOfTerm AddOneOfTerm(this TermBlock termBlock, string tableName, string fieldName, IEnumerable values, ParameterTypeId type)
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(tableName, fieldName), values, type);
		}

		/// <summary>
		/// The field name is decrypted, and the type comes from the parameter itself rather than a
		/// fixed one.
		/// </summary>
		public static OneOfTerm AddOneOfTerm(this TermBlock termBlock, ParameterInfo field, IEnumerable values)
		{
			return termBlock.AddOneOfTerm(termBlock.DecryptFieldName(termBlock.Query.Field(field), field), values, field.ParameterType);
		}

		/// <summary>
		/// The field name is used as it is, without Query.Field; the not, notPrepareFieldName and
		/// escapeValues flags are passed straight through to the core call.
		/// </summary>
		public static OneOfTerm AddOneOfTerm(this TermBlock termBlock, string fieldName
			, IEnumerable<int> values, bool not = false, bool notPrepareFieldName = false, bool escapeValues = true)
		{
			return termBlock.AddOneOfTerm(fieldName, values, ParameterTypeId.Int, not, notPrepareFieldName, escapeValues);
		}

		public static OneOfTerm AddOneOfTerm(this TermBlock termBlock, string fieldName
			, IEnumerable<string> values, bool not = false, bool notPrepareFieldName = false, bool escapeValues = true)
		{
			return termBlock.AddOneOfTerm(fieldName, values, ParameterTypeId.VarChar, not, notPrepareFieldName, escapeValues);
		}

		/// <summary>
		/// Resolves the enum field through the query and passes no flags, so the core defaults
		/// apply.
		/// </summary>
		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, TEnum fieldName, IEnumerable<int> values) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(fieldName), values, ParameterTypeId.Int);
		}

		public static OneOfTerm AddOneOfTerm(this TermBlock termBlock, string tableName, string fieldName, IEnumerable<int> values)
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(tableName, fieldName), values, ParameterTypeId.Int);
		}

		public static OneOfTerm AddOneOfTerm(this TermBlock termBlock, string tableName, string fieldName, IEnumerable<string> values)
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(tableName, fieldName), values, ParameterTypeId.VarChar);
		}

		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, string tableName, TEnum fieldName, IEnumerable<int> values) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(tableName, fieldName), values, ParameterTypeId.Int);
		}

		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, ParameterGroup table, TEnum fieldName, IEnumerable<int> values) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(table, fieldName), values, ParameterTypeId.Int);
		}

		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, ParameterGroup link, ParameterGroup table, TEnum fieldName, IEnumerable<int> values) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(link, table, fieldName), values, ParameterTypeId.Int);
		}

		/// <summary>
		/// The raw field name with Guid values passes no flags, unlike the int and string forms
		/// above.
		/// </summary>
		public static OneOfTerm AddOneOfTerm(this TermBlock termBlock, string fieldName, IEnumerable<Guid> values)
		{
			return termBlock.AddOneOfTerm(fieldName, values, ParameterTypeId.UniqueIdentifier);
		}

		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, TEnum fieldName, IEnumerable<Guid> values) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(fieldName), values, ParameterTypeId.UniqueIdentifier);
		}

		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, string tableName, TEnum fieldName, IEnumerable<Guid> values) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(tableName, fieldName), values, ParameterTypeId.UniqueIdentifier);
		}

		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, string tableName, TEnum fieldName, IEnumerable<long> values) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(tableName, fieldName), values, ParameterTypeId.BigInt);
		}

		public static OneOfTerm AddOneOfTerm(this TermBlock termBlock, string tableName, string fieldName, IEnumerable<long> values)
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(tableName, fieldName), values, ParameterTypeId.BigInt);
		}

		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, TEnum fieldName, IEnumerable<string> values) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(fieldName), values, ParameterTypeId.VarChar);
		}

		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, string tableName, TEnum fieldName, IEnumerable<string> values) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(tableName, fieldName), values, ParameterTypeId.VarChar);
		}

		/// <summary>
		/// Matches the field against a subquery's rows; no parameter type is given.
		/// </summary>
		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, TEnum fieldName, Query select) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(fieldName), select);
		}

		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, string tableName, TEnum fieldName, Query select) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(tableName, fieldName), select);
		}

		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, ParameterGroup table, TEnum fieldName, Query select) where TEnum : Enum
		{
			return termBlock.AddOneOfTerm(termBlock.Query.Field(table, fieldName), select);
		}

		/// <summary>
		/// Short form with the values listed in the call, e.g. (alias, field, 0, clientViewId).
		/// </summary>
		public static OneOfTerm AddOneOfTerm<TEnum>(this TermBlock termBlock, string tableName, TEnum fieldName, int firstValue, params int[] otherValues) where TEnum : Enum
		{
			// Example: (alias, field, 0, 5, 7) gives the list [0, 5, 7], sized to
			// otherValues.Length + 1, and passes it on to the table/enum/IEnumerable<int>
			// overload. The first value makes sure the list is never empty.
			var values = new List<int>(otherValues.Length + 1) { firstValue };
			values.AddRange(otherValues);
			return termBlock.AddOneOfTerm(tableName, fieldName, values);
		}
	}
}
