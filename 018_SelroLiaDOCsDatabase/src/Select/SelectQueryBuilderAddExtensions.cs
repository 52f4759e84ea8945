/*
 * Fluent extension methods that add select columns, constant columns, boolean case columns and
 * ORDER BY entries to a SelectQueryBuilder. Each overload turns its mix of table name, enum,
 * ParameterGroup or ParameterInfo into a field expression through the builder's Field overloads.
 * It then passes that expression to AddFieldFullInfo, AddValueField, AddCaseField or AddOrder and
 * returns the same builder, so calls can be chained. Overloads that have a ParameterInfo also pass
 * it on, mostly with a flag that says whether the column needs its full name; that flag is worked
 * out by comparing the builder's main table with the target table.
 */
namespace SelroLia.DOCs.Database.Select
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Search;
    using SelroLia.DOCs.Database.Select.Fields;

    #region AddField methods
    /// <summary>
    /// The overloads differ only in how the table and the field are named. The class keeps no state
    /// of its own, and every method adds to the builder it is given.
    /// </summary>
    public static class SelectQueryBuilderAddFieldExtension
    {
        public static SelectQueryBuilder AddFields<TEnum>(this SelectQueryBuilder selectQuery, params TEnum[] fieldNames)
            where TEnum : Enum
        {
            // Each enum value becomes a name through EnumToString. If the builder has no
            // SelectAlias, the empty string is used as the table part.
            foreach (var item in fieldNames)
            {
                selectQuery.AddFieldFullInfo(selectQuery.Field(selectQuery.SelectAlias ?? string.Empty, item.EnumToString()));
            }

            return selectQuery;
        }

        /// <summary>
        /// Unlike the overloads that take a table name, this one takes the table part from
        /// SelectAlias, the same way as the enum overload above.
        /// </summary>
        public static SelectQueryBuilder AddFields(this SelectQueryBuilder selectQuery, IEnumerable<string> fieldNames)
        {
            foreach (var item in fieldNames)
            {
                selectQuery.AddFieldFullInfo(selectQuery.Field(selectQuery.SelectAlias ?? string.Empty, item));
            }

            return selectQuery;
        }

        /// <summary>
        /// Behaves like the IEnumerable overload below. An empty collection adds nothing and still
        /// returns the builder.
        /// </summary>
        public static SelectQueryBuilder AddFields(this SelectQueryBuilder selectQuery, string tableName, IReadOnlyCollection<string> fieldNames)
        {
            foreach (var item in fieldNames)
            {
                selectQuery.AddFieldFullInfo(selectQuery.Field(tableName, item));
            }

            return selectQuery;
        }

        /// <summary>
        /// Runs the same loop as the IReadOnlyCollection overload. A null sequence throws as soon
        /// as the foreach starts.
        /// </summary>
        public static SelectQueryBuilder AddFields(this SelectQueryBuilder selectQuery, string tableName, IEnumerable<string> fieldNames)
        {
            foreach (var item in fieldNames)
            {
                selectQuery.AddFieldFullInfo(selectQuery.Field(tableName, item));
            }

            return selectQuery;
        }

        public static SelectQueryBuilder AddFields<TEnum>(this SelectQueryBuilder selectQuery, string tableName, IReadOnlyCollection<TEnum> fieldNames)
            where TEnum : Enum
        {
            // The names are converted into a list straight away. Because the argument is a
            // List<string>, overload resolution picks the IReadOnlyCollection<string> overload,
            // since that is the more specific interface.
            var convertedFieldsNames = fieldNames.Select(dc => dc.EnumToString()).ToList();

            return AddFields(selectQuery, tableName, convertedFieldsNames);
        }

        /// <summary>
        /// No table part is given here, so how the name is qualified is decided by the
        /// single-argument Field.
        /// </summary>
        public static SelectQueryBuilder AddField(this SelectQueryBuilder selectQuery, string fieldName)
            => selectQuery.AddFieldFullInfo(selectQuery.Field(fieldName));

        public static SelectQueryBuilder AddField<TEnum>(this SelectQueryBuilder selectQuery, TEnum fieldName)
            where TEnum : Enum => selectQuery.AddFieldFullInfo(selectQuery.Field(fieldName));

        /// <summary>
        /// The ParameterInfo is passed along, but without the full-name flag that the table-aware
        /// overloads below compute.
        /// </summary>
        public static SelectQueryBuilder AddField(this SelectQueryBuilder selectQuery, ParameterInfo field)
            => selectQuery.AddFieldFullInfo(selectQuery.Field(field), field);

        /// <summary>
        /// Uses the builder's SelectAll constant as the field name, so the select-all column for
        /// tableName goes through the same AddField path as any named column.
        /// </summary>
        public static SelectQueryBuilder AddSelectAllField(this SelectQueryBuilder selectQuery, string tableName) =>
            selectQuery.AddField(tableName, SelectQueryBuilder.SelectAll);

        public static SelectQueryBuilder AddField(this SelectQueryBuilder selectQuery, string tableName, string fieldName) =>
            selectQuery.AddFieldFullInfo(selectQuery.Field(tableName, fieldName));

        public static SelectQueryBuilder AddField<TEnum>(this SelectQueryBuilder selectQuery, string tableName, TEnum fieldName)
            where TEnum : Enum => selectQuery.AddFieldFullInfo(selectQuery.Field(tableName, fieldName));

        /// <summary>
        /// The full-name flag comes from a plain, case-sensitive string comparison. With TableName
        /// "Orders", passing "Customers" sets it true and passing "Orders" sets it false; "orders"
        /// would also count as a different table.
        /// </summary>
        public static SelectQueryBuilder AddField(this SelectQueryBuilder selectQuery, string tableName, ParameterInfo field) =>
            selectQuery.AddFieldFullInfo(
                selectQuery.Field(tableName, field), 
                field,
                selectQuery.TableName != tableName);
        
        public static SelectQueryBuilder AddField<TEnum>(this SelectQueryBuilder selectQuery, TEnum tableName, string fieldName)
            where TEnum : Enum => selectQuery.AddFieldFullInfo(selectQuery.Field(tableName, fieldName));

        /// <summary>
        /// These type parameters are constrained to struct, IComparable, IFormattable and
        /// IConvertible rather than to Enum, so numeric types such as int also satisfy them.
        /// </summary>
        public static SelectQueryBuilder AddField<TEnum1, TEnum2>(this SelectQueryBuilder selectQuery, TEnum1 tableName, TEnum2 fieldName)
            where TEnum1 : struct, IComparable, IFormattable, IConvertible
            where TEnum2 : struct, IComparable, IFormattable, IConvertible => selectQuery.AddFieldFullInfo(selectQuery.Field(tableName, fieldName));

        public static SelectQueryBuilder AddField<TEnum>(this SelectQueryBuilder selectQuery, ParameterGroup table, TEnum fieldName)
            where TEnum : Enum => selectQuery.AddFieldFullInfo(selectQuery.Field(table, fieldName));

        /// <summary>
        /// Needs the full name only when the group maps to a table other than the main one and the
        /// group is a Link group.
        /// </summary>
        public static SelectQueryBuilder AddField(this SelectQueryBuilder selectQuery, ParameterGroup table, ParameterInfo field) =>
            selectQuery.AddFieldFullInfo(
                selectQuery.Field(table, field), 
                field,
                selectQuery.TableName != selectQuery.Table(table) && Contains_s_Guid(table));

        /// <summary>
        /// With addAlias false the alias is null. Otherwise DatabaseEntityNameCreator.Alias builds
        /// it from the table and the field.
        /// </summary>
        public static SelectQueryBuilder AddField<TEnum>(this SelectQueryBuilder selectQuery, string tableName, TEnum fieldName, bool addAlias)
            where TEnum : Enum
        {
            var alias = addAlias ? DatabaseEntityNameCreator.Alias(tableName, fieldName) : null;
            selectQuery.AddFieldFullInfo(selectQuery.Field(tableName, fieldName, alias));
            return selectQuery;
        }

        /// <summary>
        /// Calls Field on the builder cast to DatabaseEntityNameCreator. The cast on null selects
        /// the overload whose first parameter is a ParameterGroup link, and passes no link group.
        /// </summary>
        public static SelectQueryBuilder AddField<TEnum>(this SelectQueryBuilder selectQuery, ParameterGroup table, TEnum fieldName, bool addAlias)
            where TEnum : Enum => selectQuery.AddFieldFullInfo(((DatabaseEntityNameCreator)selectQuery).Field((ParameterGroup)null, table, fieldName, addAlias));

        /// <summary>
        /// Unlike the overloads without addAlias, the table compared with TableName here is
        /// computed with the same addAlias setting that is used for the field.
        /// </summary>
        public static SelectQueryBuilder AddField(this SelectQueryBuilder selectQuery, ParameterGroup table, ParameterInfo field, bool addAlias) =>
            selectQuery.AddFieldFullInfo(
                selectQuery.Field((ParameterGroup)null, table, field, addAlias), 
                field,
                selectQuery.TableName != selectQuery.Table(table, addAlias) && Contains_s_Guid(table));

        public static SelectQueryBuilder AddField(this SelectQueryBuilder selectQuery, string tableName, string fieldName, string alias) =>
            selectQuery.AddFieldFullInfo(selectQuery.Field(tableName, fieldName, alias));

        public static SelectQueryBuilder AddField<TEnum>(this SelectQueryBuilder selectQuery, string tableName, TEnum fieldName, string alias)
            where TEnum : Enum => selectQuery.AddFieldFullInfo(selectQuery.Field(tableName, fieldName, alias));

        public static SelectQueryBuilder AddField<TEnum>(this SelectQueryBuilder selectQuery, TEnum tableName, string fieldName, string alias)
            where TEnum : Enum => selectQuery.AddFieldFullInfo(selectQuery.Field(tableName, fieldName, alias));

        public static SelectQueryBuilder AddField<TEnum1, TEnum2>(this SelectQueryBuilder selectQuery, TEnum1 tableName, TEnum2 fieldName, string alias)
            where TEnum1 : struct, IComparable, IFormattable, IConvertible
            where TEnum2 : struct, IComparable, IFormattable, IConvertible => selectQuery.AddFieldFullInfo(selectQuery.Field(tableName, fieldName, alias));

        /// <summary>
        /// The link group only affects the field expression that Field builds. In the ParameterInfo
        /// variant below, the full-name flag still depends only on the table group.
        /// </summary>
        public static SelectQueryBuilder AddField<TEnum>(this SelectQueryBuilder selectQuery, ParameterGroup link, ParameterGroup table, TEnum fieldName)
            where TEnum : Enum => selectQuery.AddFieldFullInfo(selectQuery.Field(link, table, fieldName));

        public static SelectQueryBuilder AddField(this SelectQueryBuilder selectQuery, ParameterGroup link, ParameterGroup table, ParameterInfo field) =>
            selectQuery.AddFieldFullInfo(
                selectQuery.Field(link, table, field), 
                field,
                selectQuery.TableName != selectQuery.Table(table) && Contains_s_Guid(table));

        public static SelectQueryBuilder AddField<TEnum>(this SelectQueryBuilder selectQuery, ParameterGroup link, ParameterGroup table, TEnum fieldName, bool addAlias)
            where TEnum : Enum => selectQuery.AddFieldFullInfo(selectQuery.Field(link, table, fieldName, addAlias));

        /// <summary>
        /// Takes a literal field name and an explicit alias. There is no ParameterInfo, so no
        /// full-name flag is passed.
        /// </summary>
        public static SelectQueryBuilder AddField(this SelectQueryBuilder selectQuery, ParameterGroup link, ParameterGroup table, string fieldName, string alias) =>
            selectQuery.AddFieldFullInfo(selectQuery.Field(link, table, fieldName, alias));

        /// <summary>
        /// Gives the same result as the expression-bodied overloads, split into three steps: build
        /// the prefixed field name, decide the full-name flag, then add the field.
        /// </summary>
        public static SelectQueryBuilder AddField(this SelectQueryBuilder selectQuery, ParameterGroup link, ParameterGroup table, ParameterInfo field, bool addAlias)
        {
            var fieldNameWithPrefix = selectQuery.Field(link, table, field, addAlias);
            // Same rule as the other ParameterGroup overloads: a different table and a Link group.
            var isRequrieFullFieldName = selectQuery.TableName != selectQuery.Table(table, addAlias) && Contains_s_Guid(table);
            selectQuery.AddFieldFullInfo(fieldNameWithPrefix, field, isRequrieFullFieldName);
            return selectQuery;
        }

        /// <summary>
        /// Adds a constant column under the given alias (none by default). With escapeValue false the value is passed
        /// to ValueField without being escaped.
        /// </summary>
        public static SelectQueryBuilder AddValueField(this SelectQueryBuilder selectQuery, object value, string alias = "", bool escapeValue = true)
        {
            // The ValueField is built from the builder, the value, the alias and the escape
            // setting, and then registered through AddValueField.
            var valueField = new ValueField(selectQuery, value, alias, escapeValue);
            selectQuery.AddValueField(valueField);
            return selectQuery;
        }

        public static SelectQueryBuilder AddBoolCaseField(this SelectQueryBuilder selectQuery, string fieldName, BoolCaseFieldUsedType usedType, string termBlockPrefix = "termCase_")
        {
            // Both null and empty names are rejected before any template is built.
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentNullException(nameof(fieldName));
            }

            // The builder, field name, usage type and prefix all go to CaseFieldBuilder, and the
            // template it returns is added as a case column.
            var boolCaseField = CaseFieldBuilder.BuildBoolCaseTemplate(selectQuery, fieldName, usedType, termBlockPrefix);
            selectQuery.AddCaseField(boolCaseField);
            return selectQuery;
        }
        
        /// <summary>
        /// True only for Link groups. A null group gives a null GroupType, which falls to the
        /// default arm and returns false.
        /// </summary>
        private static bool Contains_s_Guid(ParameterGroup table) =>
            table?.GroupType switch
            {
                ParameterGroupType.Link => true,
                _ => false,
            };
    }
    #endregion    

    /// <summary>
    /// Overloads that add ORDER BY entries. Unless a SortOrder is given they use SortOrder.Unspecified, and
    /// they always pass -1 as the position argument.
    /// </summary>
    public static class SelectQueryBuilderAddOrderExtension
    {
        #region AddOrder methods

        public static SelectQueryBuilder AddOrder(this SelectQueryBuilder selectQuery, string fieldName, ParameterInfo parameterInfo = null) =>
            selectQuery.AddOrder(selectQuery.Field(fieldName), SortOrder.Unspecified, -1, parameterInfo);
        
        public static SelectQueryBuilder AddOrder<TEnum>(this SelectQueryBuilder selectQuery, TEnum fieldName, ParameterInfo parameterInfo = null)
            where TEnum : Enum => selectQuery.AddOrder(selectQuery.Field(fieldName), SortOrder.Unspecified, -1, parameterInfo);

        public static SelectQueryBuilder AddOrder<TEnum>(this SelectQueryBuilder selectQuery, TEnum fieldName, SortOrder sort, ParameterInfo parameterInfo = null)
            where TEnum : Enum => selectQuery.AddOrder(selectQuery.Field(fieldName), sort, -1, parameterInfo);

        public static SelectQueryBuilder AddOrder(this SelectQueryBuilder selectQuery, string tableName, string fieldName, ParameterInfo parameterInfo = null) 
            => selectQuery.AddOrder(selectQuery.Field(tableName, fieldName), SortOrder.Unspecified, -1, parameterInfo);

        public static SelectQueryBuilder AddOrder<TEnum>(this SelectQueryBuilder selectQuery, string tableName, TEnum fieldName, ParameterInfo parameterInfo = null)
            where TEnum : Enum
            => selectQuery.AddOrder(selectQuery.Field(tableName, fieldName), SortOrder.Unspecified, -1, parameterInfo);

        /// <summary>
        /// In this ParameterGroup variant, the group rather than a string chooses the table part
        /// that is passed to Field.
        /// </summary>
        public static SelectQueryBuilder AddOrder<TEnum>(this SelectQueryBuilder selectQuery, ParameterGroup table, TEnum fieldName, ParameterInfo parameterInfo = null)
            where TEnum : Enum
            => selectQuery.AddOrder(selectQuery.Field(table, fieldName), SortOrder.Unspecified, -1, parameterInfo);


        public static SelectQueryBuilder AddOrder<TEnum>(this SelectQueryBuilder selectQuery, string tableName, TEnum fieldName, SortOrder sort, ParameterInfo parameterInfo = null)
            where TEnum : Enum 
            => selectQuery.AddOrder(selectQuery.Field(tableName, fieldName), sort, -1, parameterInfo);

        public static SelectQueryBuilder AddOrder<TEnum>(this SelectQueryBuilder selectQuery, ParameterGroup link, ParameterGroup table, TEnum fieldName, SortOrder sort, ParameterInfo parameterInfo = null)
            where TEnum : Enum
            => selectQuery.AddOrder(selectQuery.Field(link, table, fieldName), sort, -1, parameterInfo);

        /// <summary>
        /// parameterInfo is read without a null check, so it must not be null. Its sort parameter
        /// also comes after it, unlike the overloads where ParameterInfo is optional and last.
        /// </summary>
        public static SelectQueryBuilder AddOrder(this SelectQueryBuilder selectQuery, ParameterGroup link, ParameterGroup table, ParameterInfo parameterInfo, SortOrder sort)
        {
            var fieldName = selectQuery.Field(link, table, parameterInfo);

            // Columns flagged as needing text conversion are ordered by the expression
            // GetTextFromBlob builds around the field, not by the field itself.
            if (parameterInfo.IsRequireConvertToTextForOperations)
            {
                return selectQuery.AddOrder(selectQuery.Database.SystemFunctions.GetTextFromBlob(fieldName), sort, -1, parameterInfo);
            }

            // Every other column is ordered by the plain field expression.
            return selectQuery.AddOrder(fieldName, sort, -1, parameterInfo);
        }

        #endregion
    }
}
