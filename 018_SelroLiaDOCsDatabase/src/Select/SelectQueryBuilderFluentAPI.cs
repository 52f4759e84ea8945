/*
 * Conditional, chainable helpers for building select queries: each method takes a builder, may add
 * a field, a subquery field or a WHERE term to it, and returns a builder typed as the caller's own
 * builder type so calls can be chained. Field methods forward to SelectQueryBuilder.AddField or
 * AddFieldQuery. Term methods set the Where object's LogicalOperator and then call one of its
 * AddTerm or AddOneOfTerm overloads. Each bool overload wraps its flag in a lambda and delegates
 * to the Func<bool> overload of the same shape, and each WithTerm and null-check helper delegates
 * to a WithTermIf with a true condition, so the checks live in the Func<bool> versions. In the
 * three value-term overloads that take an enum field, the value passes through the builder's
 * Escape when that field's data-type attribute is found; other fields, column-to-column
 * comparisons and one-of lists reach Where as given.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
	/// <summary>
	/// Holds only extension methods. The generic T on each one lets a chain keep the concrete
	/// builder type, so a chain started on a subclass of SelectQueryBuilder or QueryBuilder can
	/// still call that subclass's own members after these helpers.
	/// </summary>
	public static class SelectQueryBuilderFluentAPI
	{
		#region AddField methods

		
		/// <summary>
		/// Adds the named field only when condition returns true; otherwise the same builder comes
		/// back untouched. The delegate is invoked exactly once per call and must not be null,
		/// because invoking a null delegate throws NullReferenceException. Example: AddFieldIf(()
		/// =&gt; showPrice, "Price") with showPrice false leaves the field list as it was and
		/// returns the builder.
		/// </summary>
		public static T AddFieldIf<T>( this T select, Func<bool> condition, string fieldName ) where T : SelectQueryBuilder
		{
			if( condition() ) {
				// The cast gives AddField's result back as T so the chain keeps the caller's type;
				// if the object AddField returns is not a T, the cast throws InvalidCastException.
				return (T)select.AddField( fieldName );
			}

			return select;
		}

		/// <summary>
		/// Form for a condition that is already known. The flag is captured in a lambda and handed
		/// to the Func&lt;bool&gt; overload above, so it is evaluated by the caller before this
		/// call rather than deferred.
		/// </summary>
		public static T AddFieldIf<T>( this T select, bool condition, string fieldName ) where T : SelectQueryBuilder
		{
			return AddFieldIf<T>( select, () =>
				{ return condition; }, fieldName );
		}
		
		
		/// <summary>
		/// Adds the builder select as a subquery field of query, under alias when one is given
		/// (null by default), but only when condition returns true. Both arguments are typed T, so
		/// T is inferred from both and the returned builder has that common type.
		/// </summary>
		public static T AddFieldQueryIf<T>( this T query, T select, Func<bool> condition, string alias = null ) where T : SelectQueryBuilder
		{
			if( condition() ) {
				// The cast back to T follows the same rule as in AddFieldIf: it throws
				// InvalidCastException if AddFieldQuery returns something that is not a T.
				return (T)query.AddFieldQuery(select, alias);
			}

			return query;
		}

		/// <summary>
		/// Bool form of the subquery helper; wraps the flag and delegates, with the alias still
		/// defaulting to null.
		/// </summary>
		public static T AddFieldQueryIf<T>( this T query, T select, bool condition, string alias = null ) where T : SelectQueryBuilder
		{
			return AddFieldQueryIf<T>( query, select, () =>
				{ return condition; }, alias );
		}

		
		/// <summary>
		/// Enum-named field variant. The enum value is handed to AddField as is, and AddField
		/// decides how it becomes a column name. The TEnum constraint (struct plus IComparable,
		/// IFormattable, IConvertible) admits enums but also other structs such as int, so overload
		/// resolution may also pick this method for such arguments.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, Func<bool> condition, TEnum fieldName )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( fieldName );
			}

			return select;
		}

		/// <summary>
		/// Bool form of the enum-field variant; the flag is wrapped and the Func&lt;bool&gt;
		/// overload does the work.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, bool condition, TEnum fieldName )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum>( select, () =>
				{ return condition; }, fieldName );
		}

		
		/// <summary>
		/// ParameterInfo variant: the field descriptor goes straight to AddField, which works out
		/// the column from it.
		/// </summary>
		public static T AddFieldIf<T>( this T select, Func<bool> condition, ParameterInfo field ) where T : SelectQueryBuilder
		{
			if( condition() ) {
				return (T)select.AddField( field );
			}

			return select;
		}

		/// <summary>
		/// Bool form of the ParameterInfo variant.
		/// </summary>
		public static T AddFieldIf<T>( this T select, bool condition, ParameterInfo field ) where T : SelectQueryBuilder
		{
			return AddFieldIf<T>( select, () =>
				{ return condition; }, field );
		}

		
		/// <summary>
		/// Table-qualified variant: tableName and fieldName are forwarded to AddField in that
		/// order, so swapping the two string arguments still compiles but names a different column.
		/// </summary>
		public static T AddFieldIf<T>( this T select, Func<bool> condition, string tableName, string fieldName ) where T : SelectQueryBuilder
		{
			if( condition() ) {
				return (T)select.AddField( tableName, fieldName );
			}

			return select;
		}

		/// <summary>
		/// Bool form of the table-qualified string variant.
		/// </summary>
		public static T AddFieldIf<T>( this T select, bool condition, string tableName, string fieldName ) where T : SelectQueryBuilder
		{
			return AddFieldIf<T>( select, () =>
				{ return condition; }, tableName, fieldName );
		}

        
		/// <summary>
		/// Table-qualified variant whose field name is an enum value while the table stays a plain
		/// string.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, Func<bool> condition, string tableName, TEnum fieldName )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( tableName, fieldName );
			}

			return select;
		}

		/// <summary>
		/// Bool form; the flag is wrapped so the enum overload above holds the branch.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, bool condition, string tableName, TEnum fieldName )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum>( select, () =>
				{ return condition; }, tableName, fieldName );
		}

		
		/// <summary>
		/// Table-qualified ParameterInfo variant: the explicit tableName is passed beside the field
		/// descriptor, in table-then-field order.
		/// </summary>
		public static T AddFieldIf<T>( this T select, Func<bool> condition, string tableName, ParameterInfo field ) where T : SelectQueryBuilder
		{
			if( condition() ) {
				return (T)select.AddField( tableName, field );
			}

			return select;
		}

		/// <summary>
		/// Bool form of the table-plus-ParameterInfo variant.
		/// </summary>
		public static T AddFieldIf<T>( this T select, bool condition, string tableName, ParameterInfo field ) where T : SelectQueryBuilder
		{
			return AddFieldIf<T>( select, () =>
				{ return condition; }, tableName, field );
		}

        
		/// <summary>
		/// Here the table is the enum value and the field a string, the reverse of the variant at
		/// 101; both still go to AddField in table, field order.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, Func<bool> condition, TEnum tableName, string fieldName )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( tableName, fieldName );
			}

			return select;
		}

		/// <summary>
		/// Bool form of the enum-table, string-field variant.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, bool condition, TEnum tableName, string fieldName )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum>( select, () =>
				{ return condition; }, tableName, fieldName );
		}

        
		/// <summary>
		/// Both table and field are enum values, each with its own type parameter so they may come
		/// from different enum types.
		/// </summary>
		public static T AddFieldIf<T, TEnum1, TEnum2>( this T select, Func<bool> condition, TEnum1 tableName, TEnum2 fieldName )
			where T : SelectQueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( tableName, fieldName );
			}

			return select;
		}

		/// <summary>
		/// Bool form; the two enum type parameters are passed on explicitly to the Func&lt;bool&gt;
		/// overload.
		/// </summary>
		public static T AddFieldIf<T, TEnum1, TEnum2>( this T select, bool condition, TEnum1 tableName, TEnum2 fieldName )
			where T : SelectQueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum1, TEnum2>( select, () =>
				{ return condition; }, tableName, fieldName );
		}

		
		/// <summary>
		/// Table given as a ParameterGroup, field as an enum value; both are forwarded to AddField
		/// unchanged.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, Func<bool> condition, ParameterGroup table, TEnum fieldName )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( table, fieldName );
			}

			return select;
		}

		/// <summary>
		/// Bool form of the ParameterGroup-plus-enum variant.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, bool condition, ParameterGroup table, TEnum fieldName )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum>( select, () =>
				{ return condition; }, table, fieldName );
		}

        
		/// <summary>
		/// ParameterGroup table with a ParameterInfo field.
		/// </summary>
		public static T AddFieldIf<T>( this T select, Func<bool> condition, ParameterGroup table, ParameterInfo field )
			where T : SelectQueryBuilder
		{
			if( condition() ) {
				return (T)select.AddField( table, field );
			}

			return select;
		}

        /// <summary>
        /// Bool form of the ParameterGroup-plus-ParameterInfo variant.
        /// </summary>
        public static T AddFieldIf<T>( this T select, bool condition, ParameterGroup table, ParameterInfo field ) where T : SelectQueryBuilder
		{
			return AddFieldIf<T>( select, () =>
				{ return condition; }, table, field );
		}

		#region Псевдонимы полей
		
		/// <summary>
		/// Adds an addAlias flag to the table-plus-enum-field form. The flag is forwarded to
		/// AddField untouched; what alias, if any, is produced when it is true is decided by
		/// AddField.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, Func<bool> condition, string tableName, TEnum fieldName, bool addAlias )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( tableName, fieldName, addAlias );
			}

			return select;
		}

		/// <summary>
		/// Bool form; note there are two bool parameters here, condition first and addAlias last,
		/// and they are not interchangeable.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, bool condition, string tableName, TEnum fieldName, bool addAlias )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum>( select, () =>
				{ return condition; }, tableName, fieldName, addAlias );
		}

		
		/// <summary>
		/// ParameterGroup table and enum field with the addAlias flag forwarded to AddField.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, Func<bool> condition, ParameterGroup table, TEnum fieldName, bool addAlias )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( table, fieldName, addAlias );
			}

			return select;
		}

		/// <summary>
		/// Bool form; condition gates the call, addAlias only shapes the field when the call
		/// happens.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, bool condition, ParameterGroup table, TEnum fieldName, bool addAlias )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum>( select, () =>
				{ return condition; }, table, fieldName, addAlias );
		}

        
		/// <summary>
		/// ParameterGroup table and ParameterInfo field with the addAlias flag.
		/// </summary>
		public static T AddFieldIf<T>( this T select, Func<bool> condition, ParameterGroup table, ParameterInfo field, bool addAlias )
			where T : SelectQueryBuilder
		{
			if( condition() ) {
				return (T)select.AddField( table, field, addAlias );
			}

			return select;
		}

        /// <summary>
        /// Bool form of the ParameterInfo alias variant.
        /// </summary>
        public static T AddFieldIf<T>( this T select, bool condition, ParameterGroup table, ParameterInfo field, bool addAlias ) where T : SelectQueryBuilder
		{
			return AddFieldIf<T>( select, () =>
				{ return condition; }, table, field, addAlias );
		}
		#endregion

		#region Имя таблицы и псевдоним поля
		
		/// <summary>
		/// Explicit alias form: the alias string goes to AddField as the third argument, after
		/// tableName and fieldName, so the three strings must be supplied in table, field, alias
		/// order.
		/// </summary>
		public static T AddFieldIf<T>( this T select, Func<bool> condition, string tableName, string fieldName, string alias ) where T : SelectQueryBuilder
		{
			if( condition() ) {
				return (T)select.AddField( tableName, fieldName, alias );
			}

			return select;
		}

		/// <summary>
		/// Bool form of the three-string alias variant.
		/// </summary>
		public static T AddFieldIf<T>( this T select, bool condition, string tableName, string fieldName, string alias ) where T : SelectQueryBuilder
		{
			return AddFieldIf<T>( select, () =>
				{ return condition; }, tableName, fieldName, alias );
		}

        
		/// <summary>
		/// String table, enum field and explicit alias string.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, Func<bool> condition, string tableName, TEnum fieldName, string alias )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( tableName, fieldName, alias );
			}

			return select;
		}

		/// <summary>
		/// Bool form of the string-table, enum-field alias variant.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, bool condition, string tableName, TEnum fieldName, string alias )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum>( select, () =>
				{ return condition; }, tableName, fieldName, alias );
		}

        
		/// <summary>
		/// Enum table, string field and explicit alias string.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, Func<bool> condition, TEnum tableName, string fieldName, string alias )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( tableName, fieldName, alias );
			}

			return select;
		}

		/// <summary>
		/// Bool form of the enum-table alias variant.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, bool condition, TEnum tableName, string fieldName, string alias )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum>( select, () =>
				{ return condition; }, tableName, fieldName, alias );
		}

        
		/// <summary>
		/// Enum table and enum field with an explicit alias, each enum having its own type
		/// parameter.
		/// </summary>
		public static T AddFieldIf<T, TEnum1, TEnum2>( this T select, Func<bool> condition, TEnum1 tableName, TEnum2 fieldName, string alias )
			where T : SelectQueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( tableName, fieldName, alias );
			}

			return select;
		}

		/// <summary>
		/// Bool form; all three type parameters are passed explicitly to the Func&lt;bool&gt;
		/// overload.
		/// </summary>
		public static T AddFieldIf<T, TEnum1, TEnum2>( this T select, bool condition, TEnum1 tableName, TEnum2 fieldName, string alias )
			where T : SelectQueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum1, TEnum2>( select, () =>
				{ return condition; }, tableName, fieldName, alias );
		}

		#endregion
		#region Таблицы из Link, один вариант

		/// <summary>
		/// Link form: link and table are both ParameterGroup values, passed to AddField as link,
		/// then table, then field. Because they share a type, the compiler will not catch them
		/// being swapped.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, Func<bool> condition, ParameterGroup link, ParameterGroup table, TEnum fieldName )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( link, table, fieldName );
			}

			return select;
		}

		/// <summary>
		/// Bool form of the link variant with an enum field.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, bool condition, ParameterGroup link, ParameterGroup table, TEnum fieldName )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum>( select, () =>
				{ return condition; }, link, table, fieldName );
		}

        
		/// <summary>
		/// Link form with a ParameterInfo field; same link-then-table order.
		/// </summary>
		public static T AddFieldIf<T>( this T select, Func<bool> condition, ParameterGroup link, ParameterGroup table, ParameterInfo field )
			where T : SelectQueryBuilder
		{
			if( condition() ) {
				return (T)select.AddField( link, table, field );
			}

			return select;
		}

		/// <summary>
		/// Bool form of the link-plus-ParameterInfo variant.
		/// </summary>
		public static T AddFieldIf<T>( this T select, bool condition, ParameterGroup link, ParameterGroup table, ParameterInfo field )
			where T : SelectQueryBuilder
		{
			return AddFieldIf<T>( select, () =>
				{ return condition; }, link, table, field );
		}
		#endregion
		#region Таблицы из Link и псевдонимы полей, один вариант
        
		/// <summary>
		/// Link form with an enum field and the addAlias flag forwarded to AddField.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, Func<bool> condition, ParameterGroup link, ParameterGroup table, TEnum fieldName, bool addAlias )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				return (T)select.AddField( link, table, fieldName, addAlias );
			}

			return select;
		}

		/// <summary>
		/// Bool form; condition first, addAlias last.
		/// </summary>
		public static T AddFieldIf<T, TEnum>( this T select, bool condition, ParameterGroup link, ParameterGroup table, TEnum fieldName, bool addAlias )
			where T : SelectQueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return AddFieldIf<T, TEnum>( select, () =>
				{ return condition; }, link, table, fieldName, addAlias );
		}

        
		/// <summary>
		/// Link form with a ParameterInfo field and the addAlias flag.
		/// </summary>
		public static T AddFieldIf<T>( this T select, Func<bool> condition, ParameterGroup link, ParameterGroup table, ParameterInfo field, bool addAlias )
			where T : SelectQueryBuilder
		{
			if( condition() ) {
				return (T)select.AddField( link, table, field, addAlias );
			}

			return select;
		}

        /// <summary>
        /// Bool form of the link, ParameterInfo and alias variant.
        /// </summary>
        public static T AddFieldIf<T>( this T select, bool condition, ParameterGroup link, ParameterGroup table, ParameterInfo field, bool addAlias )
			where T : SelectQueryBuilder
		{
			return AddFieldIf<T>( select, () =>
				{ return condition; }, link, table, field, addAlias );
		}
		#endregion
		#endregion
		
		#region WhereTerm methods
		
		#region OPERATORS

		
		#region Обычный оператор
		
		/// <summary>
		/// Unconditional term comparing the column named by first with second, using the
		/// logicalOperator text. It delegates to WithTermIf with true. Example: WithTerm(q, "Age",
		/// "&gt;", 18) becomes WithTermIf(q, true, "Age", "&gt;", () =&gt; 18, And), which sets
		/// Where.LogicalOperator to And and calls Where.AddTerm("Age", "&gt;", 18). The value is
		/// already computed before the lambda captures it; only callers of WithTermIf can defer it.
		/// </summary>
		public static T WithTerm<T>( this T select, string first, string logicalOperator, object second, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, true, first, logicalOperator, () => second, whereOperator );
		}

		
		/// <summary>
		/// Enum field compared with a value. Through the enum WithTermIf the value is passed to
		/// Escape when GetFieldDataTypeAttr finds a data-type attribute on the field.
		/// </summary>
		public static T WithTerm<T, TEnum>( this T select, TEnum fieldName, string logicalOperator, object value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, fieldName, logicalOperator, () => value, whereOperator );
		}

		
		/// <summary>
		/// ParameterInfo field compared with a value; no Escape is applied on this path.
		/// </summary>
		public static T WithTerm<T>( this T select, ParameterInfo field, string logicalOperator, object value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, true, field, logicalOperator, () => value, whereOperator );
		}

		
		/// <summary>
		/// Table-qualified string field compared with a value; passed to AddTerm without escaping.
		/// </summary>
		public static T WithTerm<T>( this T select, string tableName, string fieldName, string logicalOperator, object value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, true, tableName, fieldName, logicalOperator, () => value, whereOperator );
		}

		
		/// <summary>
		/// Table-qualified enum field; this reaches the escaping WithTermIf overload at 667.
		/// </summary>
		public static T WithTerm<T, TEnum>( this T select, string tableName, TEnum fieldName, string logicalOperator, object value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, tableName, fieldName, logicalOperator, () => value, whereOperator );
		}

		
		/// <summary>
		/// Table-qualified ParameterInfo field compared with a value, without escaping.
		/// </summary>
		public static T WithTerm<T>( this T select, string tableName, ParameterInfo field, string logicalOperator, object value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, true, tableName, field, logicalOperator, () => value, whereOperator );
		}
		#endregion
		#region Оператор сравнения
        
		/// <summary>
		/// Column-to-column comparison: the right side is a table and field rather than an object,
		/// so nothing is escaped. Example: WithTerm(q, "Orders", "ClientId", "=", "Clients", "Id")
		/// ends in Where.AddTerm("Orders", "ClientId", "=", "Clients", "Id").
		/// </summary>
		public static T WithTerm<T>( this T select, string tableName1, string fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Column comparison with an enum field on the right side only.
		/// </summary>
		public static T WithTerm<T, TEnum>( this T select, string tableName1, string fieldName1, string logicalOperator, string tableName2, TEnum fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Column comparison with an enum field on the left side only.
		/// </summary>
		public static T WithTerm<T, TEnum>( this T select, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Column comparison in which both fields are enum values, possibly of different enum
		/// types.
		/// </summary>
		public static T WithTerm<T, TEnum1, TEnum2>( this T select, string tableName1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Column comparison from an enum field to a ParameterInfo field, each side with its own
		/// table name.
		/// </summary>
		public static T WithTerm<T, TEnum>( this T select, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, tableName1, fieldName1, logicalOperator, tableName2, field2, whereOperator );
		}

		
		/// <summary>
		/// Column comparison between two ParameterInfo fields, each qualified by its own table
		/// name.
		/// </summary>
		public static T WithTerm<T>( this T select, string tableName1, ParameterInfo field1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, true, tableName1, field1, logicalOperator, tableName2, field2, whereOperator );
		}

        
		/// <summary>
		/// Column comparison whose right table is a ParameterGroup rather than a name.
		/// </summary>
		public static T WithTerm<T, TEnum1, TEnum2>( this T select, string tableName1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, tableName1, fieldName1, logicalOperator, table2, fieldName2, whereOperator );
		}
		
		/// <summary>
		/// Column comparison whose left table is a ParameterGroup and whose right side is a plain
		/// table and field name.
		/// </summary>
		public static T WithTerm<T, TEnum>( this T select, ParameterGroup table1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, table1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// As above, but the right field is an enum value too.
		/// </summary>
		public static T WithTerm<T, TEnum1, TEnum2>( this T select, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, table1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator );
		}

        
		/// <summary>
		/// ParameterGroup table with a string field compared to a value; the value reaches AddTerm
		/// unescaped.
		/// </summary>
		public static T WithTerm<T>( this T select, ParameterGroup table, string fieldName, string logicalOperator, object value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, true, table, fieldName, logicalOperator, () => value, whereOperator );
		}

		/// <summary>
		/// ParameterGroup table with an enum field: this lands in the escaping overload at 923, so
		/// the value is escaped when the field's data-type attribute is found.
		/// </summary>
		public static T WithTerm<T, TEnum>( this T select, ParameterGroup table, TEnum fieldName, string logicalOperator, object value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, table, fieldName, logicalOperator, () => value, whereOperator );
		}
		/// <summary>
		/// Column comparison between two ParameterGroup tables, each with its own enum field.
		/// </summary>
		public static T WithTerm<T, TEnum1, TEnum2>( this T select, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, table1, fieldName1, logicalOperator, table2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Link, table and string field compared to a value; routed to the link overload of
		/// WithTermIf, which applies no Escape.
		/// </summary>
		public static T WithTerm<T>( this T select, ParameterGroup link, ParameterGroup table, string fieldName, string logicalOperator, object value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, true, link, table, fieldName, logicalOperator, () => value, whereOperator );
		}

		
		/// <summary>
		/// Column comparison in which each side is located by its own link and table; the order is
		/// link, table, field for the left side, then again for the right.
		/// </summary>
		public static T WithTerm<T, TEnum1, TEnum2>( this T select, ParameterGroup link1, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup link2, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum1 : struct, IComparable, IFormattable, IConvertible where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, true, link1, table1, fieldName1, logicalOperator, link2, table2, fieldName2, whereOperator );
		}
		
		#endregion
		
		/// <summary>
		/// Bool form of the basic conditional term; the flag is wrapped in a lambda so the
		/// Func&lt;bool&gt; overload below holds the logic.
		/// </summary>
		public static T WithTermIf<T>( this T select, bool condition, string first, string logicalOperator, Func<object> second, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, () =>
				{ return condition; }, first, logicalOperator, second, whereOperator );
		}

		
		/// <summary>
		/// Core of the plain string-field term. When condition returns true, the operator is set
		/// first, the term added second, and second invoked only at that point. When it returns
		/// false, neither Where nor second is touched, so a second that is costly or would throw is
		/// never evaluated.
		/// </summary>
		public static T WithTermIf<T>( this T select, Func<bool> condition, string first, string logicalOperator, Func<object> second, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			if( condition() ) {
				// Where holds one LogicalOperator property; setting it just before AddTerm makes
				// it hold this call's operator when the term is added, replacing whatever an
				// earlier call left there.
				select.Where.LogicalOperator = whereOperator;
				// A null second delegate adds the term with a null value instead of throwing.
				select.Where.AddTerm( first, logicalOperator, second == null ? null : second() );
			}

			return select;
		}


		
		/// <summary>
		/// Bool form of the enum-field term; keeps the escaping logic in one place.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, bool condition, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, () =>
				{ return condition; }, fieldName, logicalOperator, value, whereOperator );
		}

		
		/// <summary>
		/// Enum-field term with escaping. The field's data-type attribute is looked up with
		/// GetFieldDataTypeAttr; without one the raw value goes to AddTerm, and with one the value
		/// first passes through select.Escape with the attribute's Type and Nullable. The lookup
		/// runs only when condition is true.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, Func<bool> condition, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				var fieldDataTypeInfo = fieldName.GetFieldDataTypeAttr();
				select.Where.LogicalOperator = whereOperator;

				// No attribute means no type to escape against, so the value is used exactly as
				// the delegate produced it.
				if( fieldDataTypeInfo == null ) {
					select.Where.AddTerm( fieldName, logicalOperator, value == null ? null : value() );
				}
				else
				{
					// In this overload a null value delegate adds null directly, bypassing Escape,
					// while a delegate that returns null still goes through Escape. The delegate
					// runs inside the Escape argument list, after the lookup and the operator
					// assignment.
					select.Where.AddTerm(
						fieldName,
						logicalOperator,
						value == null ? null : select.Escape(
							value(),
							fieldDataTypeInfo.Type,
							fieldDataTypeInfo.Nullable ) );
				}
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the ParameterInfo-field term.
		/// </summary>
		public static T WithTermIf<T>( this T select, bool condition, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, () =>
				{ return condition; }, field, logicalOperator, value, whereOperator );
		}

		
		/// <summary>
		/// ParameterInfo field term: this method applies no Escape and passes the value, or null
		/// for a null delegate, straight to AddTerm.
		/// </summary>
		public static T WithTermIf<T>( this T select, Func<bool> condition, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( field, logicalOperator, value == null ? null : value() );
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the table-qualified string-field term.
		/// </summary>
		public static T WithTermIf<T>( this T select, bool condition, string tableName, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, () =>
				{ return condition; }, tableName, fieldName, logicalOperator, value, whereOperator );
		}

		
		/// <summary>
		/// Table-qualified string field: same operator-then-term order, value invoked only when
		/// condition holds, no escaping.
		/// </summary>
		public static T WithTermIf<T>( this T select, Func<bool> condition, string tableName, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( tableName, fieldName, logicalOperator, value == null ? null : value() );
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the table-qualified enum-field term.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, bool condition, string tableName, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, () =>
				{ return condition; }, tableName, fieldName, logicalOperator, value, whereOperator );
		}

		
		/// <summary>
		/// Table-qualified enum field with escaping. Unlike the field-only enum overload, the value
		/// is resolved into realValue before the branch, so a null delegate still leads to
		/// Escape(null, Type, Nullable) when the attribute exists.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, Func<bool> condition, string tableName, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				var fieldDataTypeInfo = fieldName.GetFieldDataTypeAttr();

				select.Where.LogicalOperator = whereOperator;
				// Evaluated once here and reused by whichever branch runs, so the delegate is
				// never called twice.
				var realValue = value == null ? null : value();

				if( fieldDataTypeInfo == null ) {
					select.Where.AddTerm( tableName, fieldName, logicalOperator, realValue );
				}
				else {
					// The escaped result, not the raw value, is what Where stores for typed enum
					// fields.
					select.Where.AddTerm( tableName, fieldName, logicalOperator, select.Escape( realValue, fieldDataTypeInfo.Type, fieldDataTypeInfo.Nullable ) );
				}
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the table-plus-ParameterInfo term.
		/// </summary>
		public static T WithTermIf<T>( this T select, bool condition, string tableName, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, () =>
				{ return condition; }, tableName, field, logicalOperator, value, whereOperator );
		}

		
		/// <summary>
		/// Table name with a ParameterInfo field; no Escape is applied.
		/// </summary>
		public static T WithTermIf<T>( this T select, Func<bool> condition, string tableName, ParameterInfo field, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( tableName, field, logicalOperator, value == null ? null : value() );
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the two-column string comparison.
		/// </summary>
		public static T WithTermIf<T>( this T select, bool condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, () =>
				{ return condition; }, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Compares two columns; only the operator is set and the five names forwarded, with no
		/// value delegate to evaluate.
		/// </summary>
		public static T WithTermIf<T>( this T select, Func<bool> condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( tableName1, fieldName1, logicalOperator, tableName2, fieldName2 );
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the comparison with an enum right field.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, bool condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, TEnum fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, () =>
				{ return condition; }, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Two-column comparison; enum values go to AddTerm unescaped, since no value is compared.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, Func<bool> condition, string tableName1, string fieldName1, string logicalOperator, string tableName2, TEnum fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( tableName1, fieldName1, logicalOperator, tableName2, fieldName2 );
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the comparison with an enum left field.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, bool condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, () =>
				{ return condition; }, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Two-column comparison with an enum on the left; forwarded unchanged to AddTerm.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, Func<bool> condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( tableName1, fieldName1, logicalOperator, tableName2, fieldName2 );
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the comparison between two enum fields.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>( this T select, bool condition, string tableName1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, () =>
				{ return condition; }, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Two enum fields, possibly of different enum types, compared column to column.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>( this T select, Func<bool> condition, string tableName1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum1 : struct, IComparable, IFormattable, IConvertible where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( tableName1, fieldName1, logicalOperator, tableName2, fieldName2 );
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the enum-to-ParameterInfo comparison.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, bool condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, () =>
				{ return condition; }, tableName1, fieldName1, logicalOperator, tableName2, field2, whereOperator );
		}

		
		/// <summary>
		/// Enum field on the left, ParameterInfo field on the right, each with its own table name.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, Func<bool> condition, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( tableName1, fieldName1, logicalOperator, tableName2, field2 );
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the comparison between two ParameterInfo fields.
		/// </summary>
		public static T WithTermIf<T>( this T select, bool condition, string tableName1, ParameterInfo field1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, () =>
				{ return condition; }, tableName1, field1, logicalOperator, tableName2, field2, whereOperator );
		}

		
		/// <summary>
		/// Two ParameterInfo fields, each qualified by an explicit table name, compared without
		/// escaping.
		/// </summary>
		public static T WithTermIf<T>( this T select, Func<bool> condition, string tableName1, ParameterInfo field1, string logicalOperator, string tableName2, ParameterInfo field2, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( tableName1, field1, logicalOperator, tableName2, field2 );
			}

			return select;
		}

        
		/// <summary>
		/// Bool form of the comparison whose right table is a ParameterGroup.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>( this T select, bool condition, string tableName1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, () =>
				{ return condition; }, tableName1, fieldName1, logicalOperator, table2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Left side by table name and enum field, right side by ParameterGroup and enum field.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>( this T select, Func<bool> condition, string tableName1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( tableName1, fieldName1, logicalOperator, table2, fieldName2 );
			}

			return select;
		}

        
		/// <summary>
		/// Bool form of the comparison whose left table is a ParameterGroup.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, bool condition, ParameterGroup table1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, () =>
				{ return condition; }, table1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// ParameterGroup and enum field on the left, table and field names on the right.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, Func<bool> condition, ParameterGroup table1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( table1, fieldName1, logicalOperator, tableName2, fieldName2 );
			}

			return select;
		}

        
		/// <summary>
		/// Bool form; same behavior as the wrapping lambdas elsewhere, only written in expression
		/// form.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>( this T select, bool condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf(select, () => condition, table1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
		}

		
		/// <summary>
		/// ParameterGroup and enum field on the left, table name and enum field on the right.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>( this T select, Func<bool> condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( table1, fieldName1, logicalOperator, tableName2, fieldName2 );
			}

			return select;
		}

        
		/// <summary>
		/// Bool form of the ParameterGroup and string-field term.
		/// </summary>
		public static T WithTermIf<T>( this T select, bool condition, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, () =>
				{ return condition; }, table, fieldName, logicalOperator, value, whereOperator );
		}

		
		/// <summary>
		/// ParameterGroup table with a string field; the value, or null for a null delegate, is
		/// added without escaping.
		/// </summary>
		public static T WithTermIf<T>( this T select, Func<bool> condition, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			if( condition() ) {

				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( table, fieldName, logicalOperator, value == null ? null : value() );
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the ParameterGroup and enum-field term.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, bool condition, ParameterGroup table, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, () =>
				{ return condition; }, table, fieldName, logicalOperator, value, whereOperator );
		}

		
		/// <summary>
		/// ParameterGroup table with an enum field: same escaping path as the table-name overload
		/// at 667, with realValue computed before the attribute check.
		/// </summary>
		public static T WithTermIf<T, TEnum>( this T select, Func<bool> condition, ParameterGroup table, TEnum fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				var fieldDataTypeInfo = fieldName.GetFieldDataTypeAttr();
				select.Where.LogicalOperator = whereOperator;

				// As at 673, a null delegate gives null here, and that null still reaches Escape
				// when an attribute is found.
				var realValue = value == null ? null : value();

				if( fieldDataTypeInfo == null ) {
					select.Where.AddTerm( table, fieldName, logicalOperator, realValue );
				}
				else {
					select.Where.AddTerm( table, fieldName, logicalOperator, select.Escape( realValue, fieldDataTypeInfo.Type, fieldDataTypeInfo.Nullable ) );
				}
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the comparison between two ParameterGroup tables.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>( this T select, bool condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, () =>
				{ return condition; }, table1, fieldName1, logicalOperator, table2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Two ParameterGroup tables, each with its own enum field, compared column to column.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>( this T select, Func<bool> condition, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( table1, fieldName1, logicalOperator, table2, fieldName2 );
			}

			return select;
		}
		

		
		/// <summary>
		/// Bool form of the link, table and string-field term.
		/// </summary>
		public static T WithTermIf<T>( this T select, bool condition, ParameterGroup link, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf( select, () =>
				{ return condition; }, link, table, fieldName, logicalOperator, value, whereOperator );
		}

		
		/// <summary>
		/// Link and table locate the column; the value is invoked only when condition holds and is
		/// not escaped.
		/// </summary>
		public static T WithTermIf<T>( this T select, Func<bool> condition, ParameterGroup link, ParameterGroup table, string fieldName, string logicalOperator, Func<object> value, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( link, table, fieldName, logicalOperator, value == null ? null : value() );
			}

			return select;
		}

		
		/// <summary>
		/// Bool form of the link-based column comparison; nine arguments are forwarded in the same
		/// order.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>( this T select, bool condition, ParameterGroup link1, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup link2, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf( select, () =>
				{ return condition; }, link1, table1, fieldName1, logicalOperator, link2, table2, fieldName2, whereOperator );
		}

		
		/// <summary>
		/// Link-based column comparison: both sides are resolved by AddTerm from their own link and
		/// table, and no value is involved.
		/// </summary>
		public static T WithTermIf<T, TEnum1, TEnum2>( this T select, Func<bool> condition, ParameterGroup link1, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup link2, ParameterGroup table2, TEnum2 fieldName2, LogicalOperatorType whereOperator = LogicalOperatorType.And )
			where T : QueryBuilder
			where TEnum1 : struct, IComparable, IFormattable, IConvertible
			where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			if( condition() ) {
				select.Where.LogicalOperator = whereOperator;
				select.Where.AddTerm( link1, table1, fieldName1, logicalOperator, link2, table2, fieldName2 );
			}

			return select;
		}
		#endregion

		#region ONE OF

		
		/// <summary>
		/// One-of terms have no condition: each call always sets the operator and adds the term.
		/// This variant takes an untyped IEnumerable with an explicit ParameterTypeId, both passed
		/// to AddOneOfTerm; an empty or null sequence is passed straight through, and AddOneOfTerm
		/// decides what that means.
		/// </summary>
		public static T WithOneOfTerm<T>( this T select, string fieldName, IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			// Same operator-then-term order as the WithTermIf methods, so this call's operator is
			// in place when the term is added.
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(fieldName, values, type);

			return select;
		}

		
		/// <summary>
		/// Table-qualified untyped list with an explicit type id.
		/// </summary>
		public static T WithOneOfTerm<T>( this T select, string tableName, string fieldName, IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(tableName, fieldName, values, type);

			return select;
		}

		
		/// <summary>
		/// ParameterInfo variant: no type id is passed, AddOneOfTerm receives only the field and
		/// the values.
		/// </summary>
		public static T WithOneOfTerm<T>( this T select, ParameterInfo field, IEnumerable values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(field, values);

			return select;
		}

		
		/// <summary>
		/// Integer list against a string field name.
		/// </summary>
		public static T WithOneOfTerm<T>( this T select, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(fieldName, values);

			return select;
		}

		
		/// <summary>
		/// String list against a string field name.
		/// </summary>
		public static T WithOneOfTerm<T>( this T select, string fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(fieldName, values);

			return select;
		}

		
		/// <summary>
		/// Integer list against an enum field; unlike the value terms, no data-type attribute
		/// lookup or Escape happens here.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(fieldName, values);

			return select;
		}

		
		/// <summary>
		/// Table-qualified integer list.
		/// </summary>
		public static T WithOneOfTerm<T>( this T select, string tableName, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(tableName, fieldName, values);

			return select;
		}

		
		/// <summary>
		/// Table name with an enum field and an integer list.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, string tableName, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(tableName, fieldName, values);

			return select;
		}

		
		/// <summary>
		/// ParameterGroup table with an enum field and an integer list.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(table, fieldName, values);

			return select;
		}

		
		/// <summary>
		/// Link and table locate the enum field for an integer list.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, ParameterGroup link, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(link, table, fieldName, values);

			return select;
		}

		
		/// <summary>
		/// Guid list against a string field name.
		/// </summary>
		public static T WithOneOfTerm<T>( this T select, string fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(fieldName, values);

			return select;
		}

		
		/// <summary>
		/// Guid list against an enum field.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, TEnum fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(fieldName, values);

			return select;
		}

		
		/// <summary>
		/// Table name, enum field and a Guid list.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, string tableName, TEnum fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(tableName, fieldName, values);

			return select;
		}

		
		/// <summary>
		/// String list against an enum field.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(fieldName, values);

			return select;
		}

		
		/// <summary>
		/// Table name, enum field and a string list.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, string tableName, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(tableName, fieldName, values);

			return select;
		}

		
		/// <summary>
		/// Values come from another select builder rather than an in-memory list; the subselect
		/// object is handed to AddOneOfTerm as is.
		/// </summary>
		public static T WithOneOfTerm<T>( this T select, string fieldName, SelectQueryBuilder subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(fieldName, subselect);

			return select;
		}

		
		/// <summary>
		/// Subselect values against an enum field.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, TEnum fieldName, SelectQueryBuilder subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(fieldName, subselect);

			return select;
		}

		
		/// <summary>
		/// Subselect values against a table name and enum field.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, string tableName, TEnum fieldName, SelectQueryBuilder subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(tableName, fieldName, subselect);

			return select;
		}

		
		/// <summary>
		/// Subselect values against a ParameterGroup table and enum field.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, ParameterGroup table, TEnum fieldName, SelectQueryBuilder subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(table, fieldName, subselect);

			return select;
		}

		
		/// <summary>
		/// Values given as one prepared string; this method neither splits nor checks it and leaves
		/// its use to AddOneOfTerm.
		/// </summary>
		public static T WithOneOfTerm<T>( this T select, string fieldName, string valuesString, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(fieldName, valuesString);

			return select;
		}

		
		/// <summary>
		/// Prepared values string against an enum field.
		/// </summary>
		public static T WithOneOfTerm<T, TEnum>( this T select, TEnum fieldName, string valuesString, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			select.Where.LogicalOperator = whereOperator;
			select.Where.AddOneOfTerm(fieldName, valuesString);

			return select;
		}
		#endregion

		#region NULL checks

		/// <summary>
		/// Operator text that OperationType.Is maps to, fetched once when the class is first
		/// initialized and reused by all nine WhenIsNull overloads.
		/// </summary>
		private static string _isOperator = OperationType.Is.GetOperation();
		/// <summary>
		/// Operator text for OperationType.IsNot, likewise computed once and shared by all nine
		/// WhenIsNotNull overloads.
		/// </summary>
		private static string _isNotOperator = OperationType.IsNot.GetOperation();
		/// <summary>
		/// Right-hand value of every null check. Being a string, it reaches AddTerm as the text
		/// NULL rather than as a null reference.
		/// </summary>
		private const string _nullValue = "NULL";

		/// <summary>
		/// Adds the null check unconditionally through the plain WithTermIf. Example: WhenIsNull(q,
		/// "DeletedAt") ends in Where.AddTerm("DeletedAt", the Is operator text, "NULL") with
		/// LogicalOperator And.
		/// </summary>
		public static T WhenIsNull<T>( this T select, string first, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, first, _isOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// Enum field: routed through the escaping WithTermIf, so when the field has a data-type
		/// attribute the NULL text goes to select.Escape with that type and nullability like any
		/// other value, and Escape's result is what AddTerm receives.
		/// </summary>
		public static T WhenIsNull<T, TEnum>( this T select, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf(select, true, fieldName, _isOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// ParameterInfo field: the NULL text is passed without escaping.
		/// </summary>
		public static T WhenIsNull<T>( this T select, ParameterInfo field, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, field, _isOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// Table name and string field: the NULL text is passed without escaping.
		/// </summary>
		public static T WhenIsNull<T>( this T select, string tableName, string fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, tableName, fieldName, _isOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// Table name and enum field: goes through the escaping overload at 667, so Escape may
		/// receive the NULL text.
		/// </summary>
		public static T WhenIsNull<T, TEnum>( this T select, string tableName, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf(select, true, tableName, fieldName, _isOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// Table name and ParameterInfo field, no escaping.
		/// </summary>
		public static T WhenIsNull<T>( this T select, string tableName, ParameterInfo field, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, tableName, field, _isOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// ParameterGroup and enum field: goes through the escaping overload at 923.
		/// </summary>
		public static T WhenIsNull<T, TEnum>( this T select, ParameterGroup table, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf(select, true, table, fieldName, _isOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// ParameterGroup and string field: the NULL text reaches AddTerm unchanged.
		/// </summary>
		public static T WhenIsNull<T>( this T select, ParameterGroup table, string fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, table, fieldName, _isOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// Link, table and string field, no escaping.
		/// </summary>
		public static T WhenIsNull<T>( this T select, ParameterGroup link, ParameterGroup table, string fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, link, table, fieldName, _isOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// Mirror of WhenIsNull for the IsNot operator. Example: WhenIsNotNull(q, "Email") ends in
		/// Where.AddTerm("Email", the IsNot operator text, "NULL").
		/// </summary>
		public static T WhenIsNotNull<T>( this T select, string first, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, first, _isNotOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// Enum field: as at 1214, the NULL text may pass through Escape when the field's attribute
		/// is found.
		/// </summary>
		public static T WhenIsNotNull<T, TEnum>( this T select, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf(select, true, fieldName, _isNotOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// ParameterInfo field, unescaped.
		/// </summary>
		public static T WhenIsNotNull<T>( this T select, ParameterInfo field, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, field, _isNotOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// Table name and string field, unescaped.
		/// </summary>
		public static T WhenIsNotNull<T>( this T select, string tableName, string fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, tableName, fieldName, _isNotOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// Table name and enum field; uses the escaping path.
		/// </summary>
		public static T WhenIsNotNull<T, TEnum>( this T select, string tableName, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf(select, true, tableName, fieldName, _isNotOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// Table name and ParameterInfo field, unescaped.
		/// </summary>
		public static T WhenIsNotNull<T>( this T select, string tableName, ParameterInfo field, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, tableName, field, _isNotOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// ParameterGroup and enum field; uses the escaping path.
		/// </summary>
		public static T WhenIsNotNull<T, TEnum>( this T select, ParameterGroup table, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return WithTermIf(select, true, table, fieldName, _isNotOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// ParameterGroup and string field, unescaped.
		/// </summary>
		public static T WhenIsNotNull<T>( this T select, ParameterGroup table, string fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, table, fieldName, _isNotOperator, () => _nullValue, whereOperator);
		}

		
		/// <summary>
		/// Link, table and string field, unescaped; the operator defaults to And like every other
		/// helper here.
		/// </summary>
		public static T WhenIsNotNull<T>( this T select, ParameterGroup link, ParameterGroup table, string fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And ) where T : QueryBuilder
		{
			return WithTermIf(select, true, link, table, fieldName, _isNotOperator, () => _nullValue, whereOperator);
		}
		#endregion
		#endregion
	}
}
