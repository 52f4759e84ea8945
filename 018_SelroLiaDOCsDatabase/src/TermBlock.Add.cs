/*
 * Builds search conditions on a TermBlock through many AddTerm, AddTermEquals and AddKeyTerm
 * extension overloads. They differ only in how a field and its comparison partner are named: an
 * enum member, a plain string, a ParameterInfo, a ParameterGroup table, or a link plus a table.
 * Each TermBlock overload that takes an OperationType turns it into an operator string with
 * GetOperation and forwards to its string-operator twin. That twin resolves each side to a field
 * through termBlock.Query.Field and passes field, operator and value (or second field) to a
 * three-argument AddTerm on the block. Overloads on Term forward to term.Parent, so chained calls
 * keep filling one block.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Every method here is a thin adapter that ends in a three-argument AddTerm on the block.
    /// Overload choice therefore decides only how names are turned into fields and whether a value
    /// is converted first; the Term itself is built further down the chain.
    /// </summary>
    public static class TermBlockAddTermExtensions
    {
        /// <summary>
        /// The field is resolved from the enum alone through Query.Field(fieldName), with no table
        /// name, so it relies on whatever default table the query applies to a bare enum field.
        /// </summary>
        public static Term AddTerm<TEnum>(this TermBlock termBlock, TEnum fieldName, string logicalOperator, object value)
            where TEnum : Enum
        {
            // The resolved field, the unchanged operator string and the raw value go straight to
            // the block's three-argument AddTerm; no escaping happens at this level.
            return termBlock.AddTerm(termBlock.Query.Field(fieldName), logicalOperator, value);
        }

        /// <summary>
        /// Operator-enum form: for example, OperationType.Equal is first turned into its operator
        /// string by GetOperation and then handled exactly like the string-operator overload above.
        /// </summary>
        public static Term AddTerm<TEnum>(this TermBlock termBlock, TEnum fieldName, OperationType logicalOperator, object value)
            where TEnum : Enum
        {
            // With a string operator the call binds to the enum-field overload above, which
            // resolves the field.
            return termBlock.AddTerm(fieldName, logicalOperator.GetOperation(), value);
        }

        /// <summary>
        /// A term added right after another one (a chain of AddTerm calls) goes into the same
        /// block, under the block's operator.
        /// </summary>
        public static Term AddTerm<TEnum>(this Term term, TEnum fieldName, string logicalOperator, object value)
            where TEnum : Enum
        {
            // term.Parent is the block that holds term, so a.AddTerm(x, ...).AddTerm(y, ...) adds
            // y beside a in that block rather than nesting it under a.
            return term.Parent.AddTerm(fieldName, logicalOperator, value);
        }

        /// <summary>
        /// Same forwarding as the string-operator version; the OperationType is converted later, by
        /// the TermBlock overload that term.Parent binds to.
        /// </summary>
        public static Term AddTerm<TEnum>(this Term term, TEnum fieldName, OperationType logicalOperator, object value)
            where TEnum : Enum
        {
            return term.Parent.AddTerm(fieldName, logicalOperator, value);
        }

        /// <summary>
        /// Field-to-field comparison chained from an existing term. It forwards with its arguments
        /// unchanged to the TermBlock overload whose first table is a string and whose first field
        /// is an enum.
        /// </summary>
        public static Term AddTerm<TEnum>(this Term term, string tableName1, TEnum fieldName1, OperationType logicalOperator, string tableName2, string fieldName2)
            where TEnum : Enum
        {
            return term.Parent.AddTerm(tableName1, fieldName1, logicalOperator, tableName2, fieldName2);
        }

        /// <summary>
        /// ParameterInfo form without a table name; the field comes from Query.Field(field).
        /// </summary>
        public static Term AddTerm(this TermBlock termBlock, ParameterInfo field, string logicalOperator, object value)
        {
            // Before it is stored, the value is passed through DecryptValue together with the same
            // ParameterInfo, so the value that reaches the term is whatever DecryptValue returns
            // for this field.
            return termBlock.AddTerm(termBlock.Query.Field(field), logicalOperator, termBlock.DecryptValue(field, value));
        }

        /// <summary>
        /// Converts the operator and reuses the ParameterInfo overload above, so the DecryptValue
        /// step also applies here.
        /// </summary>
        public static Term AddTerm(this TermBlock termBlock, ParameterInfo field, OperationType logicalOperator, object value)
        {
            return termBlock.AddTerm(field, logicalOperator.GetOperation(), value);
        }

        /// <summary>
        /// Table and field given as strings are joined into one field reference by
        /// Query.Field(tableName, fieldName); the value passes through untouched.
        /// </summary>
        public static Term AddTerm(this TermBlock termBlock, string tableName, string fieldName, string logicalOperator, object value)
        {
            return termBlock.AddTerm(termBlock.Query.Field(tableName, fieldName), logicalOperator, value);
        }

        public static Term AddTerm(this TermBlock termBlock, string tableName, string fieldName, OperationType logicalOperator, object value)
        {
            return termBlock.AddTerm(tableName, fieldName, logicalOperator.GetOperation(), value);
        }

        /// <summary>
        /// Mixed form: the table is a string and the field an enum member, both handed to
        /// Query.Field in that order.
        /// </summary>
        public static Term AddTerm<TEnum>(this TermBlock termBlock, string tableName, TEnum fieldName, string logicalOperator, object value)
            where TEnum : Enum
        {
            return termBlock.AddTerm(termBlock.Query.Field(tableName, fieldName), logicalOperator, value);
        }

        public static Term AddTerm<TEnum>(this TermBlock termBlock, string tableName, TEnum fieldName, OperationType operationType, object value)
            where TEnum : Enum
        {
            return termBlock.AddTerm(tableName, fieldName, operationType.GetOperation(), value);
        }

        /// <summary>
        /// Table-qualified ParameterInfo form. As in the table-less version, the value goes through
        /// DecryptValue for this field before the term is added.
        /// </summary>
        public static Term AddTerm(this TermBlock termBlock, string tableName, ParameterInfo field, string logicalOperator, object value)
        {
            return termBlock.AddTerm(termBlock.Query.Field(tableName, field), logicalOperator, termBlock.DecryptValue(field, value));
        }

        public static Term AddTerm(this TermBlock termBlock, string tableName, ParameterInfo field, OperationType logicalOperator, object value)
        {
            return termBlock.AddTerm(tableName, field, logicalOperator.GetOperation(), value);
        }

        /// <summary>
        /// Field-to-field comparison. The right-hand side is a second resolved field, not a literal
        /// value, so the term compares two columns, for example a foreign key against a primary
        /// key.
        /// </summary>
        public static Term AddTerm(this TermBlock termBlock, string tableName1, string fieldName1, string logicalOperator, string tableName2, string fieldName2)
        {
            // The second field is resolved with Query.Field and passed in the value position of
            // the three-argument AddTerm.
            return termBlock.AddTerm(termBlock.Query.Field(tableName1, fieldName1), logicalOperator, termBlock.Query.Field(tableName2, fieldName2));
        }

        public static Term AddTerm(this TermBlock termBlock, string tableName1, string fieldName1, OperationType logicalOperator, string tableName2, string fieldName2)
        {
            return termBlock.AddTerm(tableName1, fieldName1, logicalOperator.GetOperation(), tableName2, fieldName2);
        }

        /// <summary>
        /// Same field-to-field shape, with the right-hand field given as an enum member.
        /// </summary>
        public static Term AddTerm<TEnum>(this TermBlock termBlock, string tableName1, string fieldName1, string logicalOperator, string tableName2, TEnum fieldName2)
            where TEnum : Enum
        {
            return termBlock.AddTerm(termBlock.Query.Field(tableName1, fieldName1), logicalOperator, termBlock.Query.Field(tableName2, fieldName2));
        }

        public static Term AddTerm<TEnum>(this TermBlock termBlock, string tableName1, string fieldName1, OperationType logicalOperator, string tableName2, TEnum fieldName2)
            where TEnum : Enum
        {
            return termBlock.AddTerm(tableName1, fieldName1, logicalOperator.GetOperation(), tableName2, fieldName2);
        }

        /// <summary>
        /// Same field-to-field shape, with the left-hand field given as an enum member and the
        /// right-hand field as a string.
        /// </summary>
        public static Term AddTerm<TEnum>(this TermBlock termBlock, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2)
            where TEnum : Enum
        {
            return termBlock.AddTerm(termBlock.Query.Field(tableName1, fieldName1), logicalOperator, termBlock.Query.Field(tableName2, fieldName2));
        }

        public static Term AddTerm<TEnum>(this TermBlock termBlock, string tableName1, TEnum fieldName1, OperationType logicalOperator, string tableName2, string fieldName2)
            where TEnum : Enum
        {
            return termBlock.AddTerm(tableName1, fieldName1, logicalOperator.GetOperation(), tableName2, fieldName2);
        }

        /// <summary>
        /// Both fields are enum members, each resolved against its own table name by Query.Field.
        /// </summary>
        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, string tableName1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(termBlock.Query.Field(tableName1, fieldName1), logicalOperator, termBlock.Query.Field(tableName2, fieldName2));
        }

        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, string tableName1, TEnum1 fieldName1, OperationType operationType, string tableName2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(tableName1, fieldName1, operationType.GetOperation(), tableName2, fieldName2);
        }

        /// <summary>
        /// The right-hand field comes from a ParameterInfo. Its resolved name is passed through
        /// DecryptFieldName before use, while the left-hand enum field is used as resolved.
        /// </summary>
        public static Term AddTerm<TEnum>(this TermBlock termBlock, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, ParameterInfo field2)
            where TEnum : Enum
        {
            // DecryptFieldName receives both the already resolved field and the ParameterInfo it
            // came from, and its result becomes the comparison partner.
            return termBlock.AddTerm(termBlock.Query.Field(tableName1, fieldName1), logicalOperator, termBlock.DecryptFieldName(termBlock.Query.Field(tableName2, field2), field2));
        }

        public static Term AddTerm<TEnum>(this TermBlock termBlock, string tableName1, TEnum fieldName1, OperationType logicalOperator, string tableName2, ParameterInfo field2)
            where TEnum : Enum
        {
            return termBlock.AddTerm(tableName1, fieldName1, logicalOperator.GetOperation(), tableName2, field2);
        }

        /// <summary>
        /// Both sides are ParameterInfo fields, and each resolved field goes through
        /// DecryptFieldName with its own ParameterInfo.
        /// </summary>
        public static Term AddTerm(this TermBlock termBlock, string tableName1, ParameterInfo field1, string logicalOperator, string tableName2, ParameterInfo field2)
        {
            // The two DecryptFieldName calls are independent; each uses only its own table and
            // ParameterInfo.
            return termBlock.AddTerm(termBlock.DecryptFieldName(termBlock.Query.Field(tableName1, field1), field1), logicalOperator, termBlock.DecryptFieldName(termBlock.Query.Field(tableName2, field2), field2));
        }

        public static Term AddTerm(this TermBlock termBlock, string tableName1, ParameterInfo field1, OperationType logicalOperator, string tableName2, ParameterInfo field2)
        {
            return termBlock.AddTerm(tableName1, field1, logicalOperator.GetOperation(), tableName2, field2);
        }

        /// <summary>
        /// The right-hand table is a ParameterGroup instead of a string. Query.Field has a matching
        /// overload that accepts the group with an enum field.
        /// </summary>
        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, string tableName1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(termBlock.Query.Field(tableName1, fieldName1), logicalOperator, termBlock.Query.Field(table2, fieldName2));
        }

        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, string tableName1, TEnum1 fieldName1, OperationType logicalOperator, ParameterGroup table2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(tableName1, fieldName1, logicalOperator.GetOperation(), table2, fieldName2);
        }

        /// <summary>
        /// Mirror of the overload above: here the left-hand table is a ParameterGroup and the
        /// right-hand side is a string table with a string field.
        /// </summary>
        public static Term AddTerm<TEnum>(this TermBlock termBlock, ParameterGroup table1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2)
            where TEnum : Enum
        {
            return termBlock.AddTerm(termBlock.Query.Field(table1, fieldName1), logicalOperator, termBlock.Query.Field(tableName2, fieldName2));
        }

        public static Term AddTerm<TEnum>(this TermBlock termBlock, ParameterGroup table1, TEnum fieldName1, OperationType logicalOperator, string tableName2, string fieldName2)
            where TEnum : Enum
        {
            return termBlock.AddTerm(table1, fieldName1, logicalOperator.GetOperation(), tableName2, fieldName2);
        }

        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(termBlock.Query.Field(table1, fieldName1), logicalOperator, termBlock.Query.Field(tableName2, fieldName2));
        }

        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, ParameterGroup table1, TEnum1 fieldName1, OperationType logicalOperator, string tableName2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(table1, fieldName1, logicalOperator.GetOperation(), tableName2, fieldName2);
        }

        /// <summary>
        /// Field-against-value form in which the table is a ParameterGroup and the field a string.
        /// </summary>
        public static Term AddTerm(this TermBlock termBlock, ParameterGroup table, string fieldName, string logicalOperator, object value)
        {
            return termBlock.AddTerm(termBlock.Query.Field(table, fieldName), logicalOperator, value);
        }

        public static Term AddTerm(this TermBlock termBlock, ParameterGroup table, string fieldName, OperationType logicalOperator, object value)
        {
            return termBlock.AddTerm(table, fieldName, logicalOperator.GetOperation(), value);
        }

        /// <summary>
        /// Field-against-value form in which the table is a ParameterGroup and the field an enum
        /// member.
        /// </summary>
        public static Term AddTerm<TEnum>(this TermBlock termBlock, ParameterGroup table, TEnum fieldName, string logicalOperator, object value)
            where TEnum : Enum
        {
            return termBlock.AddTerm(termBlock.Query.Field(table, fieldName), logicalOperator, value);
        }

        public static Term AddTerm<TEnum>(this TermBlock termBlock, ParameterGroup table, TEnum fieldName, OperationType logicalOperator, object value)
            where TEnum : Enum
        {
            return termBlock.AddTerm(table, fieldName, logicalOperator.GetOperation(), value);
        }

        /// <summary>
        /// ParameterGroup table with a ParameterInfo field. The field is resolved by
        /// Query.Field(table, field) and the value is forwarded as given.
        /// </summary>
        public static Term AddTerm(this TermBlock termBlock, ParameterGroup table, ParameterInfo field, string logicalOperator, object value)
        {
            return termBlock.AddTerm(termBlock.Query.Field(table, field), logicalOperator, value);
        }

        public static Term AddTerm(this TermBlock termBlock, ParameterGroup table, ParameterInfo field, OperationType logicalOperator, object value)
        {
            return termBlock.AddTerm(table, field, logicalOperator.GetOperation(), value);
        }

        /// <summary>
        /// Field-to-field comparison in which both tables are ParameterGroups.
        /// </summary>
        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(termBlock.Query.Field(table1, fieldName1), logicalOperator, termBlock.Query.Field(table2, fieldName2));
        }

        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, ParameterGroup table1, TEnum1 fieldName1, OperationType logicalOperator, ParameterGroup table2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(table1, fieldName1, logicalOperator.GetOperation(), table2, fieldName2);
        }

        /// <summary>
        /// Three-part field path: Query.Field(link, table, fieldName) resolves the field of table
        /// as reached through the link group.
        /// </summary>
        public static Term AddTerm(this TermBlock termBlock, ParameterGroup link, ParameterGroup table, string fieldName, string logicalOperator, object value)
        {
            return termBlock.AddTerm(termBlock.Query.Field(link, table, fieldName), logicalOperator, value);
        }

        public static Term AddTerm(this TermBlock termBlock, ParameterGroup link, ParameterGroup table, string fieldName, OperationType logicalOperator, object value)
        {
            return termBlock.AddTerm(link, table, fieldName, logicalOperator.GetOperation(), value);
        }

        /// <summary>
        /// Only the left-hand field goes through a link group; the right-hand field is resolved
        /// directly from table2.
        /// </summary>
        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, ParameterGroup link1, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(termBlock.Query.Field(link1, table1, fieldName1), logicalOperator, termBlock.Query.Field(table2, fieldName2));
        }

        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, ParameterGroup link1, ParameterGroup table1, TEnum1 fieldName1, OperationType logicalOperator, ParameterGroup table2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(link1, table1, fieldName1, logicalOperator.GetOperation(), table2, fieldName2);
        }

        /// <summary>
        /// Both sides go through a link group, each resolved with its own link and table.
        /// </summary>
        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, ParameterGroup link1, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup link2, ParameterGroup table2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(termBlock.Query.Field(link1, table1, fieldName1), logicalOperator, termBlock.Query.Field(link2, table2, fieldName2));
        }

        public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, ParameterGroup link1, ParameterGroup table1, TEnum1 fieldName1, OperationType logicalOperator, ParameterGroup link2, ParameterGroup table2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(link1, table1, fieldName1, logicalOperator.GetOperation(), link2, table2, fieldName2);
        }

        // Равенство

        public static Term AddTermEquals(this TermBlock termBlock, string fullTableFieldName, object value, bool quotedValue = false)
        {
            // Adds an equality term on the single name given, treated as the full table and field
            // name, with the value passed on as is.
            return termBlock.AddTerm(fullTableFieldName, OperationType.Equal, value);
        }

        /// <summary>
        /// Equality between two columns, with both fields given as enums; it goes through the
        /// OperationType overload to the string-operator overload.
        /// </summary>
        public static Term AddTermEquals<TEnum1, TEnum2>(this TermBlock termBlock, string tableName1, TEnum1 fieldName1Item, string tableName2, TEnum2 fieldName2Item)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTerm(tableName1, fieldName1Item, OperationType.Equal, tableName2, fieldName2Item);
        }

        public static Term AddTermEquals<TEnum1>(this TermBlock termBlock, string tableName1, TEnum1 fieldName1Item, string tableName2, string fieldName2)
            where TEnum1 : Enum
        {
            return termBlock.AddTerm(tableName1, fieldName1Item, OperationType.Equal, tableName2, fieldName2);
        }

        public static Term AddTermEquals<TEnum1>(this TermBlock termBlock, string tableName1, string fieldName1, string tableName2, TEnum1 fieldName2Item)
            where TEnum1 : Enum
        {
            return termBlock.AddTerm(tableName1, fieldName1, OperationType.Equal, tableName2, fieldName2Item);
        }

        /// <summary>
        /// The enum field is turned into a string with EnumToString, so the call lands on the
        /// string-table and string-field equality overload below. escapeValue is passed along.
        /// </summary>
        public static Term AddTermEquals<TEnum1>(this TermBlock termBlock, string tableName, TEnum1 fieldNameItem, object value, bool escapeValue = false)
            where TEnum1 : Enum
        {
            return termBlock.AddTermEquals(tableName, fieldNameItem.EnumToString(), value, escapeValue);
        }

        /// <summary>
        /// Both the table and the field are enums, and both are turned into strings before reaching
        /// the same string equality overload.
        /// </summary>
        public static Term AddTermEquals<TEnum1, TEnum2>(this TermBlock termBlock, TEnum1 tableNameItem, TEnum2 fieldNameItem, object value, bool escapeValue = false)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddTermEquals(tableNameItem.EnumToString(), fieldNameItem.EnumToString(), value, escapeValue);
        }

        /// <summary>
        /// Final stop for the value-equality overloads above that take an escapeValue flag.
        /// </summary>
        public static Term AddTermEquals(this TermBlock termBlock, string tableName, string fieldName, object value, bool escapeValue = false)
        {
            // With escapeValue true, the value is first converted by
            // ValuesToEscapedConverter.Escape using this query; with false, the raw value is
            // stored. The term is then added through the string table and field OperationType
            // overload.
            return termBlock.AddTerm(tableName, fieldName, OperationType.Equal, escapeValue ? ValuesToEscapedConverter.Escape(termBlock.Query, value, true) : value);
        }

        /// <summary>
        /// Column-to-column equality in which all four names are strings.
        /// </summary>
        public static Term AddTermEquals(this TermBlock termBlock, string tableName1, string fieldName1, string tableName2, string fieldName2)
        {
            return termBlock.AddTerm(tableName1, fieldName1, OperationType.Equal, tableName2, fieldName2);
        }

        /// <summary>
        /// Tables are turned into strings with EnumToString, but the enum fields are kept, so the
        /// call binds to the overload with two enum fields and resolves them through Query.Field.
        /// </summary>
        public static Term AddTermEquals<TEnum1, TEnum2, TEnum3, TEnum4>(this TermBlock termBlock, TEnum1 tableName1Item, TEnum2 fieldName1Item, TEnum3 tableName2Item, TEnum4 fieldName2Item)
            where TEnum1 : Enum
            where TEnum2 : Enum
            where TEnum3 : Enum
            where TEnum4 : Enum
        {
            return termBlock.AddTerm(tableName1Item.EnumToString(), fieldName1Item, OperationType.Equal, tableName2Item.EnumToString(), fieldName2Item);
        }

        /// <summary>
        /// Same as the four-enum form, except that the second table is already a string.
        /// </summary>
        public static Term AddTermEquals<TEnum1, TEnum2, TEnum3>(this TermBlock termBlock, TEnum1 tableName1Item, TEnum2 fieldName1Item, string tableName2, TEnum3 fieldName2Item)
            where TEnum1 : Enum
            where TEnum2 : Enum
            where TEnum3 : Enum
        {
            return termBlock.AddTerm(tableName1Item.EnumToString(), fieldName1Item, OperationType.Equal, tableName2, fieldName2Item);
        }

        /// <summary>
        /// Enum convenience form: both field enums are resolved through Query.Field with no table
        /// and then passed to the string AddKeyTerm below.
        /// </summary>
        public static Term AddKeyTerm<TEnum1, TEnum2>(this TermBlock termBlock, GuidKey key, TEnum1 idFieldName, TEnum2 guidFieldName)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return termBlock.AddKeyTerm(key, termBlock.Query.Field(idFieldName), termBlock.Query.Field(guidFieldName));
        }

        /// <summary>
        /// Adds exactly one equality term for a GuidKey, choosing the numeric id when it is usable
        /// and the Guid otherwise.
        /// </summary>
        public static Term AddKeyTerm(this TermBlock termBlock, GuidKey key, string idFieldName, string guidFieldName)
        {
            // The Guid field and its escaped value are computed before the branch, so both are
            // worked out even when the id path is taken.
            string fieldName = termBlock.Query.Field(guidFieldName);
            EscapedValue value = termBlock.Query.Database.Escape(key.Guid);

            // Only an Id of 1 or more counts as set. For example, Id 42 yields idField = 42, while
            // Id 0 or a negative Id falls through to the Guid comparison.
            if (key.Id >= 1)
            {
                string fieldName1 = termBlock.Query.Field(idFieldName);

                EscapedValue value1 = termBlock.Query.Database.Escape(key.Id);

                // The id is escaped through the query's Database and compared by equality against
                // the id field; the Guid is then not used at all.
                return termBlock.AddTerm(fieldName1, OperationType.Equal, value1);
            }

            // Fallback when the key has no positive Id: the escaped Guid is matched against the
            // Guid field.
            return termBlock.AddTerm(fieldName, OperationType.Equal, value);
        }

        /// <summary>
        /// Short form of an equality term: the field equals the value.
        /// </summary>
        public static Term AddTerm<TEnum>(this TermBlock termBlock, TEnum fieldName, object value)
            where TEnum : Enum
        {
            // Binds to the enum-field OperationType overload, which converts Equal with
            // GetOperation and then resolves the field.
            return termBlock.AddTerm(fieldName, OperationType.Equal, value);
        }

        /// <summary>
        /// A field-to-field term chained after another term goes into the same block.
        /// </summary>
        public static Term AddTerm<TEnum1, TEnum2>(this Term term, ParameterGroup table1, TEnum1 fieldName1, OperationType logicalOperator, string tableName2, TEnum2 fieldName2)
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            // Forwards to the TermBlock overload with a ParameterGroup first table, a string
            // second table and two enum fields. That overload converts the operator and resolves
            // both fields.
            return term.Parent.AddTerm(table1, fieldName1, logicalOperator, tableName2, fieldName2);
        }
    }
}
