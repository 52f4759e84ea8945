/*
 * Extension methods that add a term to a QueryBuilder's Where only when a condition holds, and
 * return the same builder typed as T so calls chain. Each overload taking a bool wraps the flag in
 * a lambda and forwards to a twin taking Func<bool>. That twin runs ThrowsIfArgsAreNull on the
 * delegate, invokes it once, and only then touches select.Where. Overloads taking a Func<object>
 * value invoke it only after the condition passes, and the column-to-column overloads have no
 * value at all; both kinds assign whereOperator, which defaults to And, to Where.LogicalOperator
 * before AddTerm. Overloads taking a plain object value do not assign it. Three enum-field
 * overloads send their value through select.Escape when the enum member has a field data type
 * attribute.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
	/// <summary>
	/// Holds no state of its own; every method changes only the select passed in, through its Where
	/// property, and hands back that same instance.
	/// </summary>
	public static class FluentApiWithTermIf
	{
		/// <summary>
		/// Converts first to text by string interpolation, so a null first becomes an empty string,
		/// and turns the OperationType into its operator string with GetOperation. The caller has
		/// already computed second, even when condition is false; here it is only wrapped in a
		/// lambda for the shared path.
		/// </summary>
		public static T WithTermIf<T>(this T select, bool condition, object first, OperationType logicalOperator, object second)
			where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, $"{first}", logicalOperator.GetOperation(), () => second);
		}

		/// <summary>
		/// The flag was evaluated by the caller before this call, but the value delegate stays
		/// deferred until the Func&lt;bool&gt; overload decides to add the term.
		/// </summary>
		public static T WithTermIf<T>(this T select, bool condition, string first, string logicalOperator, Func<object> second, LogicalOperatorType whereOperator = LogicalOperatorType.And)
			where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, first, logicalOperator, second, whereOperator);
		}

		/// <summary>
		/// Core path for a plain string field name, which goes through select.Field before reaching
		/// AddTerm. The ParameterGroup and table-name overloads pass their names to AddTerm
		/// unchanged.
		/// </summary>
		public static T WithTermIf<T>(this T select, Func<bool> condition, string first, string logicalOperator, Func<object> second, LogicalOperatorType whereOperator = LogicalOperatorType.And)
			where T : QueryBuilder
		{
			// Applied to the delegate itself, before it is invoked below.
			select.ThrowsIfArgsAreNull(condition);

			// condition is invoked exactly once. When it returns false the builder comes back
			// untouched, and its current LogicalOperator is kept as well.
			if (condition())
			{
				// Assigned on the shared Where object, so each call that adds a term overwrites
				// the operator set by an earlier call. For example, a chain of three calls using
				// the default keeps And, but a final call passing another operator replaces it.
				select.Where.LogicalOperator = whereOperator;
				// second is invoked only here, after the condition has passed, so it may read
				// state that is valid only in that case. A null delegate adds a term whose value
				// is null.
				select.Where.AddTerm(select.Field(first), logicalOperator, second == null ? null : second());
			}
			return select;
		}

		/// <summary>
		/// Bool twin of the escaping enum-field overload below.
		/// </summary>
		public static T WithTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum : Enum where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, fieldName, logicalOperator, value, whereOperator);
		}

		/// <summary>
		/// Chooses between the raw value and an escaped value, depending on whether the enum member
		/// carries a field data type attribute.
		/// </summary>
		public static T WithTermIf<T, TEnum>(this T select, Func<bool> condition, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum : Enum where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				// Looked up before anything on Where changes; whether it is null decides the
				// branch below.
				var fieldDataType = fieldName.GetFieldDataTypeAttr();
				select.Where.LogicalOperator = whereOperator;
				if (fieldDataType is null)
				{
					// Without the attribute, the delegate's result goes to AddTerm exactly as
					// returned.
					select.Where.AddTerm(fieldName, logicalOperator, value == null ? null : value());
				}
				else
				{
					// With the attribute, the value goes to select.Escape together with the
					// attribute's Type and Nullable. A null delegate skips Escape and adds null
					// here, while the table-name and ParameterGroup enum overloads further down
					// still pass a null value into Escape.
					var escapedValue = value == null ? null : select.Escape(value(), fieldDataType.Type, fieldDataType.Nullable);
					select.Where.AddTerm(fieldName, logicalOperator, escapedValue);
				}
			}

			return select;
		}

		/// <summary>
		/// Bool twin for a ParameterInfo field.
		/// </summary>
		public static T WithTermIf<T>(this T select, bool condition, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, field, logicalOperator, value, whereOperator);
		}

		/// <summary>
		/// The ParameterInfo goes to AddTerm as is, with no Field lookup and no escaping of the
		/// value.
		/// </summary>
		public static T WithTermIf<T>(this T select, Func<bool> condition, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(field, logicalOperator, value == null ? null : value());
			}
			return select;
		}

		/// <summary>
		/// Bool twin for a separate table name and field name.
		/// </summary>
		public static T WithTermIf<T>(this T select, bool condition, string tableName, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, tableName, fieldName, logicalOperator, value, whereOperator);
		}

		/// <summary>
		/// Table and field names are passed to AddTerm separately, without a Field lookup or
		/// escaping. The value delegate is still deferred until the condition passes.
		/// </summary>
		public static T WithTermIf<T>(this T select, Func<bool> condition, string tableName, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(tableName, fieldName, logicalOperator, value == null ? null : value());
			}
			return select;
		}

		// With TableName And TEnum FieldName

		public static T WithTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, OperationType logicalOperator, object value) where TEnum : Enum where T : QueryBuilder
		{
			// Delegates to FluentApiWithTerm.WithTerm only when condition is true, ignores its
			// return value and returns select. Nothing here calls ThrowsIfArgsAreNull or assigns
			// Where.LogicalOperator.
			if (condition)
				FluentApiWithTerm.WithTerm(select, tableName, fieldName, logicalOperator, value);
			return select;
		}

		/// <summary>
		/// Bool twin of the escaping table-name enum overload.
		/// </summary>
		public static T WithTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum : Enum where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, tableName, fieldName, logicalOperator, value, whereOperator);
		}

		/// <summary>
		/// Same escaping rule as the enum overload without a table name, with tableName passed
		/// along to AddTerm.
		/// </summary>
		public static T WithTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum : Enum where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				var fieldDataType = fieldName.GetFieldDataTypeAttr();
				select.Where.LogicalOperator = whereOperator;
				// The delegate is invoked before the branch. A null delegate therefore yields
				// null, and that null is still handed to Escape when the attribute exists.
				var fieldValue = value == null ? null : value();
				if (fieldDataType is null)
				{
					select.Where.AddTerm(tableName, fieldName, logicalOperator, fieldValue);
				}
				else
				{
					select.Where.AddTerm(tableName, fieldName, logicalOperator, select.Escape(fieldValue, fieldDataType.Type, fieldDataType.Nullable));
				}
			}

			return select;
		}


		// With TableName And ParameterInfo

		public static T WithTermIf<T>(this T select, bool condition, string tableName, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, tableName, field, logicalOperator, value, whereOperator);
		}

		/// <summary>
		/// Table name and ParameterInfo go straight to AddTerm, and the value is not escaped.
		/// </summary>
		public static T WithTermIf<T>(this T select, Func<bool> condition, string tableName, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(tableName, field, logicalOperator, value == null ? null : value());
			}
			return select;
		}


		// With TableName1, FieldName1, LogicalOperator, TableName2 And FieldName2

		public static T WithTermIf<T>(this T select, bool condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		/// <summary>
		/// Compares two columns, so no value delegate is involved: only the condition is evaluated
		/// and nothing is escaped. The overloads that follow differ in whether each side is a
		/// string, enum member, ParameterInfo or ParameterGroup.
		/// </summary>
		public static T WithTermIf<T>(this T select, Func<bool> condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(tableName1, fieldName1, logicalOperator, tableName2, fieldName2);
			}
			return select;
		}

		public static T WithTermIf<T, TEnum>(this T select, bool condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, TEnum fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum : Enum where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		/// <summary>
		/// Right-hand field is an enum member, passed to AddTerm as the enum itself rather than a
		/// string.
		/// </summary>
		public static T WithTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, TEnum fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum : Enum where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(tableName1, fieldName1, logicalOperator, tableName2, fieldName2);
			}
			return select;
		}

		public static T WithTermIf<T, TEnum>(this T select, bool condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum : Enum where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		/// <summary>
		/// Mirror of the previous overload, with the enum member on the left side.
		/// </summary>
		public static T WithTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum : Enum where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(tableName1, fieldName1, logicalOperator, tableName2, fieldName2);
			}
			return select;
		}

		public static T WithTermIf<T, TEnum1, TEnum2>(this T select, bool condition, string tableName1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum1 : Enum where TEnum2 : Enum where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		/// <summary>
		/// Both fields are enum members of possibly different enum types, and neither is converted
		/// here.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, string tableName1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum1 : Enum where TEnum2 : Enum where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(tableName1, fieldName1, logicalOperator, tableName2, fieldName2);
			}
			return select;
		}

		public static T WithTermIf<T, TEnum>(this T select, bool condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
		{
			return WithTermIf(select, () => condition, tableName1, fieldName1, logicalOperator, tableName2, field2, whereOperator);
		}

		/// <summary>
		/// Enum member on the left and ParameterInfo on the right, each with its own table name.
		/// </summary>
		public static T WithTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(tableName1, fieldName1, logicalOperator, tableName2, field2);
			}
			return select;
		}

		public static T WithTermIf<T>(this T select, bool condition, string tableName1, ParameterInfo field1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, tableName1, field1, logicalOperator, tableName2, field2, whereOperator);
		}

		/// <summary>
		/// ParameterInfo fields on both sides, each with its own table name.
		/// </summary>
		public static T WithTermIf<T>(this T select, Func<bool> condition, string tableName1, ParameterInfo field1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(tableName1, field1, logicalOperator, tableName2, field2);
			}
			return select;
		}


		public static T WithTermIf<T, TEnum1, TEnum2>(this T select, bool condition, string tableName1, TEnum1 fieldName1, string logicalOperator,
			ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And)
			where TEnum1 : Enum where TEnum2 : Enum where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, tableName1, fieldName1, logicalOperator, table2, fieldName2, whereOperator);
		}

		/// <summary>
		/// String table name on the left, ParameterGroup on the right, with enum members for both
		/// fields.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, string tableName1, TEnum1 fieldName1, string logicalOperator,
			ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And)
			where TEnum1 : Enum where TEnum2 : Enum where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(tableName1, fieldName1, logicalOperator, table2, fieldName2);
			}
			return select;
		}

		public static T WithTermIf<T, TEnum>(this T select, bool condition, ParameterGroup table1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
		{
			return WithTermIf(select, () => condition, table1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		/// <summary>
		/// ParameterGroup on the left; plain string table and field names on the right.
		/// </summary>
		public static T WithTermIf<T, TEnum>(this T select, Func<bool> condition, ParameterGroup table1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(table1, fieldName1, logicalOperator, tableName2, fieldName2);
			}
			return select;
		}

		public static T WithTermIf<T, TEnum1, TEnum2>(this T select, bool condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum1 : Enum where TEnum2 : Enum where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, table1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		/// <summary>
		/// ParameterGroup on the left, and a string table with an enum field on the right.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where TEnum1 : Enum where TEnum2 : Enum where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(table1, fieldName1, logicalOperator, tableName2, fieldName2);
			}
			return select;
		}

		public static T WithTermIf<T>(this T select, bool condition, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			// Forwards to the ParameterGroup overload with a string field name; the value delegate
			// stays deferred.
			return WithTermIf(select, () => condition, table, fieldName, logicalOperator, value, whereOperator);
		}

		public static T WithTermIf<T, TEnum>(this T select, bool condition, ParameterGroup table, TEnum fieldNameItem, string logicalOperator, object value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
		{
			// Turns the enum member into a string with EnumToString and wraps the already computed
			// value in a lambda. The call therefore resolves to the string-field ParameterGroup
			// overload, which skips the attribute lookup and escaping done by the Func<object>
			// enum overload below.
			return WithTermIf(select, () => condition, table, fieldNameItem.EnumToString(), logicalOperator, () => value, whereOperator);
		}

		/// <summary>
		/// ParameterGroup and string field name reach AddTerm unchanged, and the value is not
		/// escaped.
		/// </summary>
		public static T WithTermIf<T>(this T select, Func<bool> condition, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(table, fieldName, logicalOperator, value == null ? null : value());
			}

			return select;
		}

		public static T WithTermIf<T, TEnum>(this T select, bool condition, ParameterGroup table, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
		{
			return WithTermIf(select, () => condition, table, fieldName, logicalOperator, value, whereOperator);
		}

		/// <summary>
		/// Same escaping rule as the other enum-field overloads, here with a ParameterGroup table.
		/// </summary>
		public static T WithTermIf<T, TEnum>(this T select, Func<bool> condition, ParameterGroup table, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				var fieldDataType = fieldName.GetFieldDataTypeAttr();
				select.Where.LogicalOperator = whereOperator;
				// Computed before the branch, so a null delegate reaches Escape as null when the
				// attribute exists.
				var fieldValue = value == null ? null : value();
				if (fieldDataType is null)
				{
					select.Where.AddTerm(table, fieldName, logicalOperator, fieldValue);
				}
				else
				{
					select.Where.AddTerm(table, fieldName, logicalOperator, select.Escape(fieldValue, fieldDataType.Type, fieldDataType.Nullable));
				}
			}
			return select;
		}

		public static T WithTermIf<T, TEnum1, TEnum2>(this T select, bool condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And)
			where TEnum1 : Enum where TEnum2 : Enum where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, table1, fieldName1, logicalOperator, table2, fieldName2, whereOperator);
		}
		/// <summary>
		/// ParameterGroup and enum member on both sides of the comparison.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And)
			where TEnum1 : Enum where TEnum2 : Enum where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(table1, fieldName1, logicalOperator, table2, fieldName2);
			}
			return select;
		}

		public static T WithTermIf<T>(this T select, bool condition, ParameterGroup link, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, link, table, fieldName, logicalOperator, value, whereOperator);
		}

		/// <summary>
		/// link is passed to AddTerm ahead of table; this method only forwards both of them.
		/// </summary>
		public static T WithTermIf<T>(this T select, Func<bool> condition, ParameterGroup link, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(link, table, fieldName, logicalOperator, value == null ? null : value());
			}
			return select;
		}


		public static T WithTermIf<T, TEnum1, TEnum2>(this T select, bool condition, ParameterGroup link1,
			ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup link2,
			ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And)
			where TEnum1 : Enum where TEnum2 : Enum where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, link1, table1, fieldName1, logicalOperator, link2, table2, fieldName2, whereOperator);
		}

		/// <summary>
		/// Two-column form in which each side carries its own link, table and enum field. All of
		/// them go to AddTerm in that order.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, ParameterGroup link1,
			ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup link2,
			ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And)
			where TEnum1 : Enum where TEnum2 : Enum where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
			{
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm(link1, table1, fieldName1, logicalOperator, link2, table2, fieldName2);
			}
			return select;
		}

		// logicalOperator With OperationType

		public static T WithTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, OperationType logicalOperator, object value) where TEnum : Enum where T : QueryBuilder
		{
			// GetOperation yields the operator string. Because value is a plain object and not a
			// Func<object>, the call resolves to the object-valued overload just below, not to the
			// escaping enum overload.
			return WithTermIf(select, condition, fieldName, logicalOperator.GetOperation(), value);
		}

		public static T WithTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, string logicalOperator, object value) where TEnum : Enum where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, fieldName, logicalOperator, value);
		}

		/// <summary>
		/// Unlike the Func&lt;object&gt; enum overload, this one neither assigns
		/// Where.LogicalOperator nor looks up the field data type. The value reaches AddTerm
		/// unescaped, and the term uses whatever operator Where already holds.
		/// </summary>
		public static T WithTermIf<T, TEnum>(this T select, Func<bool> condition, TEnum fieldName, string logicalOperator, object value) where TEnum : Enum where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
				select.Where.AddTerm(fieldName, logicalOperator, value);
			return select;
		}

		// logicalOperator, TableName And TEnum FieldName

		public static T WithTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, string logicalOperator, object value) where TEnum : Enum where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, tableName, fieldName, logicalOperator, value);
		}

		/// <summary>
		/// Object-valued counterpart of the escaping table-name enum overload, with no
		/// LogicalOperator assignment and no escaping.
		/// </summary>
		public static T WithTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName, TEnum fieldName, string logicalOperator, object value) where TEnum : Enum where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
				select.Where.AddTerm(tableName, fieldName, logicalOperator, value);
			return select;
		}

		// logicalOperator, tableName And fieldName

		public static T WithTermIf<T>(this T select, bool condition, string tableName, string fieldName, string logicalOperator, object value) where T : QueryBuilder
		{
			return WithTermIf(select, () => condition, tableName, fieldName, logicalOperator, value);
		}

		/// <summary>
		/// value is used as given, with no deferral; the caller computed it even when condition
		/// turns out false. Where.LogicalOperator is left as it was.
		/// </summary>
		public static T WithTermIf<T>(this T select, Func<bool> condition, string tableName, string fieldName, string logicalOperator, object value) where T : QueryBuilder
		{
			select.ThrowsIfArgsAreNull(condition);

			if (condition())
				select.Where.AddTerm(tableName, fieldName, logicalOperator, value);
			return select;
		}
	}
}
