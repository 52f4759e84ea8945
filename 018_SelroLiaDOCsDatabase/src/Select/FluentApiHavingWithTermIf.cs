/*
 * Adds a HAVING term to a select query builder only when a condition holds, through a family of
 * chainable extension methods. Each overload that takes a bool wraps it in a lambda and forwards
 * to the matching Func<bool> overload, which does the work. That overload passes the builder and
 * condition to FluentApiArgsValidator.ThrowsIfArgsAreNull and evaluates the condition; when it is
 * true, it writes the joining operator onto select.Having and adds one term. Value-bearing
 * overloads take the value as a Func<object> that is invoked only after the condition passes, and
 * those with an enum field pass it through select.Escape when the enum member carries a data-type
 * attribute. The final plain-object overloads neither set the operator nor escape, and every
 * method returns the same builder so calls chain.
 */
using System;

using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;


namespace SelroLia.DOCs.Database.Select
{
	/// <summary>
	/// Holds only extension methods on SelectQueryBuilder subtypes; the generic T constraint lets
	/// each call return the caller's own builder type, so a chain keeps access to members of the
	/// derived builder.
	/// </summary>
	public static class FluentApiHavingWithTermIf
	{
		/// <summary>
		/// Bool form for a string-named left field and a lazily computed right-hand value; the bool
		/// is captured in a lambda so the Func&lt;bool&gt; overload below holds the single copy of
		/// the logic. Example: HavingWithTermIf(false, ...) returns select with Having untouched
		/// and second never invoked.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, bool condition, string first, string logicalOperator, Func<object> second, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			// Overload resolution lands on the Func<bool> overload because the lambda converts to
			// Func<bool> and not to bool.
			return select.HavingWithTermIf(() => condition, first, logicalOperator, second, whereOperator);
		}

		/// <summary>
		/// Core form: condition() is invoked once, during this call, so a condition that reads
		/// mutable state is judged by its value at this point in the chain.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, Func<bool> condition, string first, string logicalOperator, Func<object> second, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			// The argument check runs before the condition is evaluated, so the builder and
			// condition reach the validator before anything touches select.Having.
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			// The null test keeps a null condition from being invoked; should the validator return
			// for a null condition, nothing is added and select comes back unchanged.
			if (condition != null && condition())
			{
                // The connector is stored on the Having object itself rather than passed with the
                // term, and it is assigned before AddTerm so the term is added with the requested
                // operator already in place; each passing call assigns it again.
                select.Having.LogicalOperator = whereOperator;
                // second is invoked only here, after the condition passed; a null delegate yields
                // a null value that is handed to AddTerm as is.
                select.Having.AddTerm(first, logicalOperator, second?.Invoke());
			}

			return select;
		}


		/// <summary>
		/// Bool form of the enum-field overload; forwards every argument unchanged, including
		/// whereOperator, to the Func&lt;bool&gt; version.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			return select.HavingWithTermIf(() => condition, fieldName, logicalOperator, value, whereOperator);
		}

		/// <summary>
		/// Enum-field form: the enum member names the column, and any data-type attribute on it
		/// decides whether the value is escaped before being added.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, Func<bool> condition, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
				// Looked up only after the condition passed, so a skipped term costs no attribute
				// read; null means the enum member carries no such attribute.
				var fieldDataType = fieldName.GetFieldDataTypeAttr();

                select.Having.LogicalOperator = whereOperator;

                // Without a data-type attribute the raw invoked value is added and Escape is not
                // called.
                if (fieldDataType is null)
				{
                    select.Having.AddTerm(fieldName, logicalOperator, value?.Invoke());
				}
				else
				{
                    // With an attribute, Escape receives the value plus the declared type and
                    // nullability; a null delegate skips Escape and adds null, and the object cast
                    // gives both branches of the conditional one type.
                    select.Having.AddTerm(fieldName, logicalOperator, value == null ? null : (object)select.Escape(value.Invoke(), fieldDataType.Type, fieldDataType.Nullable));
				}
			}

			return select;
		}


		/// <summary>
		/// ParameterInfo field form; this field kind has no escape step, so the value reaches
		/// AddTerm exactly as invoked.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, bool condition, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			return select.HavingWithTermIf(() => condition, field, logicalOperator, value, whereOperator);
		}

		public static T HavingWithTermIf<T>(this T select, Func<bool> condition, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                // value?.Invoke() runs after LogicalOperator is set, so a value delegate that
                // throws leaves the operator assigned but adds no term.
                select.Having.AddTerm(field, logicalOperator, value?.Invoke());
			}

			return select;
		}


		/// <summary>
		/// Table-qualified form with both names given as strings; the table name is passed through
		/// to AddTerm alongside the field.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, bool condition, string tableName, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			return select.HavingWithTermIf(() => condition, tableName, fieldName, logicalOperator, value, whereOperator);
		}

		public static T HavingWithTermIf<T>(this T select, Func<bool> condition, string tableName, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                // Four-argument AddTerm taking table, field, operator and value; there is no
                // escape step because a plain string field has no attribute to read.
                select.Having.AddTerm(tableName, fieldName, logicalOperator, value?.Invoke());
			}

			return select;
		}


		/// <summary>
		/// Table-qualified enum form; like the unqualified enum form, it escapes only when the enum
		/// member has a data-type attribute.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			return select.HavingWithTermIf(() => condition, tableName, fieldName, logicalOperator, value, whereOperator);
		}

		public static T HavingWithTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
				var fieldDataType = fieldName.GetFieldDataTypeAttr();

                select.Having.LogicalOperator = whereOperator;

				// The value is invoked once, before the branch, so both paths use the same result
				// and the delegate's side effects happen exactly once.
				var valueInvoke = value?.Invoke();
				if (fieldDataType is null)
				{
                    select.Having.AddTerm(tableName, fieldName, logicalOperator, valueInvoke);
				}
				else
				{
                    // Unlike the unqualified enum overload, Escape here receives the invoked value
                    // even when the value delegate was null, so it is called with null together
                    // with the attribute's type and nullability.
                    select.Having.AddTerm(tableName, fieldName, logicalOperator, select.Escape(valueInvoke, fieldDataType.Type, fieldDataType.Nullable));
				}
			}

			return select;
		}


		/// <summary>
		/// Table name plus ParameterInfo field; the value is invoked lazily and added without
		/// escaping.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, bool condition, string tableName, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			return select.HavingWithTermIf(() => condition, tableName, field, logicalOperator, value, whereOperator);
		}

		public static T HavingWithTermIf<T>(this T select, Func<bool> condition, string tableName, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(tableName, field, logicalOperator, value?.Invoke());
			}

			return select;
		}


		/// <summary>
		/// Column-to-column overloads start here: the right side is another table and field rather
		/// than a value, so there is nothing to invoke or escape.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, bool condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			return select.HavingWithTermIf(() => condition, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		/// <summary>
		/// Only the operator assignment and a five-argument AddTerm run, with both sides passed as
		/// strings.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, Func<bool> condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
				select.Having.AddTerm(tableName1, fieldName1, logicalOperator, tableName2, fieldName2);
			}

			return select;
		}


		/// <summary>
		/// Right field given as an enum, left as a string; the enum is handed to AddTerm as is,
		/// with no attribute lookup because no value is compared.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, bool condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, TEnum fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			return select.HavingWithTermIf(() => condition, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		public static T HavingWithTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, TEnum fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(tableName1, fieldName1, logicalOperator, tableName2, fieldName2);
			}

			return select;
		}


		/// <summary>
		/// Mirror of the previous pair, with the enum on the left and the string on the right.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, bool condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			return select.HavingWithTermIf(() => condition, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		public static T HavingWithTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(tableName1, fieldName1, logicalOperator, tableName2, fieldName2);
			}

			return select;
		}


		/// <summary>
		/// Both fields given as enums, which may belong to different enum types through TEnum1 and
		/// TEnum2.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum1, TEnum2>(this T select, bool condition, string tableName1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum1 : Enum where TEnum2 : Enum
		{
			return select.HavingWithTermIf(() => condition, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		public static T HavingWithTermIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, string tableName1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum1 : Enum where TEnum2 : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(tableName1, fieldName1, logicalOperator, tableName2, fieldName2);
			}

			return select;
		}


		/// <summary>
		/// Left field given as an enum and right field as a ParameterInfo, each with its own table
		/// name.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, bool condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			return select.HavingWithTermIf(() => condition, tableName1, fieldName1, logicalOperator, tableName2, field2, whereOperator);
		}

		public static T HavingWithTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(tableName1, fieldName1, logicalOperator, tableName2, field2);
			}

			return select;
		}


		/// <summary>
		/// Both fields given as ParameterInfo, each qualified by a string table name.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, bool condition, string tableName1, ParameterInfo field1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			return select.HavingWithTermIf(() => condition, tableName1, field1, logicalOperator, tableName2, field2, whereOperator);
		}

		public static T HavingWithTermIf<T>(this T select, Func<bool> condition, string tableName1, ParameterInfo field1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(tableName1, field1, logicalOperator, tableName2, field2);
			}

			return select;
		}


		/// <summary>
		/// Right side identified by a ParameterGroup instead of a table-name string; left side by a
		/// string table and an enum field.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum1, TEnum2>(this T select, bool condition, string tableName1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum1 : Enum where TEnum2 : Enum
		{
			return select.HavingWithTermIf(() => condition, tableName1, fieldName1, logicalOperator, table2, fieldName2, whereOperator);
		}

		public static T HavingWithTermIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, string tableName1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum1 : Enum where TEnum2 : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(tableName1, fieldName1, logicalOperator, table2, fieldName2);
			}

			return select;
		}


		/// <summary>
		/// ParameterGroup with an enum field on the left; string table and string field on the
		/// right.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, bool condition, ParameterGroup table1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			return select.HavingWithTermIf(() => condition, table1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		public static T HavingWithTermIf<T, TEnum>(this T select, Func<bool> condition, ParameterGroup table1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(table1, fieldName1, logicalOperator, tableName2, fieldName2);
			}

			return select;
		}


		/// <summary>
		/// ParameterGroup on the left, string table on the right, and enum fields on both sides.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum1, TEnum2>(this T select, bool condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum1 : Enum where TEnum2 : Enum
		{
			return select.HavingWithTermIf(() => condition, table1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		public static T HavingWithTermIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum1 : Enum where TEnum2 : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(table1, fieldName1, logicalOperator, tableName2, fieldName2);
			}

			return select;
		}


		/// <summary>
		/// ParameterGroup plus a string field, compared with a lazily invoked value; there is no
		/// escape because the field is a string.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, bool condition, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			return select.HavingWithTermIf(() => condition, table, fieldName, logicalOperator, value, whereOperator);
		}

		public static T HavingWithTermIf<T>(this T select, Func<bool> condition, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(table, fieldName, logicalOperator, value?.Invoke());
			}

			return select;
		}


		/// <summary>
		/// ParameterGroup plus an enum field with a value; follows the attribute-driven escape rule
		/// of the other enum overloads.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, bool condition, ParameterGroup table, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			return select.HavingWithTermIf(() => condition, table, fieldName, logicalOperator, value, whereOperator);
		}

		public static T HavingWithTermIf<T, TEnum>(this T select, Func<bool> condition, ParameterGroup table, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
				var fieldDataType = fieldName.GetFieldDataTypeAttr();

				select.Having.LogicalOperator = whereOperator;

				// Invoked once before the branch, as in the string-table enum overload, so Escape
				// also sees null when the delegate is null.
				var valueInvoke = value?.Invoke();
				if (fieldDataType is null)
				{
                    select.Having.AddTerm(table, fieldName, logicalOperator, valueInvoke);
				}
				else
				{
                    select.Having.AddTerm(table, fieldName, logicalOperator, select.Escape(valueInvoke, fieldDataType.Type, fieldDataType.Nullable));
				}
			}

			return select;
		}


		/// <summary>
		/// Both sides identified by a ParameterGroup and an enum field.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum1, TEnum2>(this T select, bool condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum1 : Enum where TEnum2 : Enum
		{
			return select.HavingWithTermIf(() => condition, table1, fieldName1, logicalOperator, table2, fieldName2, whereOperator);
		}

		public static T HavingWithTermIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum1 : Enum where TEnum2 : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(table1, fieldName1, logicalOperator, table2, fieldName2);
			}

			return select;
		}


		/// <summary>
		/// Adds a second ParameterGroup, link, ahead of table; both are forwarded to AddTerm in
		/// that order, followed by the field, operator and invoked value.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, bool condition, ParameterGroup link, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			return select.HavingWithTermIf(() => condition, link, table, fieldName, logicalOperator, value, whereOperator);
		}

		public static T HavingWithTermIf<T>(this T select, Func<bool> condition, ParameterGroup link, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(link, table, fieldName, logicalOperator, value?.Invoke());
			}

			return select;
		}


		/// <summary>
		/// Widest column-to-column form: each side has its own link, table and enum field, all
		/// passed to the seven-argument AddTerm.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum1, TEnum2>(this T select, bool condition, ParameterGroup link1, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup link2, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum1 : Enum where TEnum2 : Enum
		{
			return select.HavingWithTermIf(() => condition, link1, table1, fieldName1, logicalOperator, link2, table2, fieldName2, whereOperator);
		}

		public static T HavingWithTermIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, ParameterGroup link1, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup link2, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : SelectQueryBuilder where TEnum1 : Enum where TEnum2 : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
			{
                select.Having.LogicalOperator = whereOperator;
                select.Having.AddTerm(link1, table1, fieldName1, logicalOperator, link2, table2, fieldName2);
			}

			return select;
		}





		/// <summary>
		/// Plain-object overloads begin here: the caller evaluates the value before the call, so it
		/// is computed even when the condition is false.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, string logicalOperator, object value) where T : SelectQueryBuilder where TEnum : Enum
		{
			return select.HavingWithTermIf(() => condition, fieldName, logicalOperator, value);
		}

		/// <summary>
		/// There is no whereOperator parameter, so whatever LogicalOperator Having already holds
		/// stays in place for this term. The enum value is also added without the attribute lookup
		/// or Escape step that the Func overloads perform.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, Func<bool> condition, TEnum fieldName, string logicalOperator, object value) where T : SelectQueryBuilder where TEnum : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
				select.Having.AddTerm(fieldName, logicalOperator, value);

			return select;
		}




		/// <summary>
		/// Table-qualified enum form with a direct value; follows the same rules as the
		/// plain-object enum overload.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, string logicalOperator, object value) where T : SelectQueryBuilder where TEnum : Enum
		{
			return select.HavingWithTermIf(() => condition, tableName, fieldName, logicalOperator, value);
		}

		/// <summary>
		/// Adds the term with tableName, the enum field and the value as given;
		/// Having.LogicalOperator is not touched.
		/// </summary>
		public static T HavingWithTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName, TEnum fieldName, string logicalOperator, object value) where T : SelectQueryBuilder where TEnum : Enum
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
                select.Having.AddTerm(tableName, fieldName, logicalOperator, value);

			return select;
		}


		/// <summary>
		/// String table and string field with an already computed value; forwards through the
		/// lambda-wrapped condition like the other bool forms.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, bool condition, string tableName, string fieldName, string logicalOperator, object value) where T : SelectQueryBuilder
		{
			return select.HavingWithTermIf(() => condition, tableName, fieldName, logicalOperator, value);
		}

		/// <summary>
		/// Same as the Func&lt;object&gt; string-table overload, except that the value is not
		/// deferred and the connector is left unchanged.
		/// </summary>
		public static T HavingWithTermIf<T>(this T select, Func<bool> condition, string tableName, string fieldName, string logicalOperator, object value) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

			if (condition != null && condition())
                select.Having.AddTerm(tableName, fieldName, logicalOperator, value);

			return select;
		}
	}
}
