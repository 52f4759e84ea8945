using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Расширение для добавления условий, учитывающих регистр строковых значений.
    /// </summary>
    public static class TermBlockStringComparisonExtensions
    {
        /// <summary>
        /// Appended after an escaped value, followed by a collation name, so the engine compares
        /// that literal under the named collation.
        /// </summary>
        private const string _collate = "COLLATE";

        /// <summary>
        /// Добавляет условие для поля <paramref name="first"/> с использованием операции сравнения <paramref name="operation"/> со значением <paramref name="second"/>
        /// <para/>
        /// - для Oracle и PostgreSQL значение приводится к верхнему регистру;
        /// <para/>
        /// - для SQL Server значение передается как есть.
        /// </summary>
        public static Term AddNormalizedValueStringComparison(this TermBlock termBlock, string first, string operation, string second, bool caseInsensitive = true)
        {
            string comparingValue;
            var serverType = termBlock.DatabaseServerType;
            if (serverType == DatabaseServerType.SqlServer)
            {
                comparingValue = second;
            }
            else if (serverType == DatabaseServerType.Oracle || serverType == DatabaseServerType.PostgreSql)
            {
                comparingValue = GetUpperCaseValue(termBlock.DatabaseGateway.SystemFunctions, second);
            }
            else
            {
                throw new NotSupportedException(termBlock.DatabaseServerType.ToString());
            }

            // SQL Server gets the value as is, and only the value is changed. The field is never
            // upper-cased here.
            return termBlock.AddTerm(first, operation, comparingValue);
        }

        /// <summary>
        /// Добавляет условие для группы полей строкового типа <paramref name="fieldName"/>, значение которой равно одному из переданных в <paramref name="fieldValues"/>
        /// <para/>
        /// - если сравнение регистронезависимое, учитывая особенности платформы, поле и значения приводятся к сравниваемому виду;
        /// <para/>
        /// - если нет, для SQL Server используется регистрозависимое правило сравнения.
        /// </summary>
        public static OneOfTerm AddOneOfStringTerm(
            this TermBlock termBlock,
            string fieldName,
            IEnumerable<string> fieldValues,
            ParameterTypeId parameterType,
            bool caseInsensitive,
            bool not = false
        )
        {
            if (!ParameterTypeInfo.IsString(parameterType))
                throw new ArgumentException("parameterType");

            // название поля или выражение, которое следует использовать в качестве имени поля
            string caseSensitiveFieldName = null;
            bool caseSensitiveValues = true;
            // новое множество сравниваемых значений из-за возможного изменения регистра строковых значений
            IEnumerable<string> newItems = fieldValues.Where(x => !string.IsNullOrEmpty(x));

            var builder = termBlock.Query;
            var db = builder.Database;
            var databaseType = builder.DatabaseServer;
            var functions = builder.SysFunc;
            var caseSensitiveOracle = databaseType == DatabaseServerType.Oracle;
            var caseSensitiveMssql = databaseType == DatabaseServerType.SqlServer;
            var caseSensitivePostgre = databaseType == DatabaseServerType.PostgreSql;
            var hasCaseInsensitiveCollation = db.Features.IsSupported_CaseInsensitiveCollation;
            bool caseBasedOnUpperExpression = false;

            if (caseInsensitive)
            {
                // для postgres при поддержке регистронезависимого collation значения сравниваются с его использованием
                if (caseSensitivePostgre && hasCaseInsensitiveCollation)
                {
                    caseSensitiveFieldName = fieldName;
                    // Each value is escaped into a literal that carries its own collation. The
                    // values are then passed as ready SQL text, and caseSensitiveValues is set to
                    // false.
                    newItems = newItems.Select(x => $"{builder.Escape(x)} {_collate} dbo.CASE_INSENSITIVE_COLLATION");
                    caseSensitiveValues = false;
                }
                // для oracle или без регистронезависимого collation сравниваются значения в нижнем регистре
                else if (caseSensitiveOracle || !hasCaseInsensitiveCollation)
                {
                    // Both sides go to lower case here: the field through the SQL LOWER function
                    // and the values through string.ToLower. The values are lowered on the client,
                    // so the two sides only match when the client and server case mappings agree.
                    caseSensitiveFieldName = functions.Lower(fieldName);
                    newItems = newItems.Select(x => x.ToLower());
                    caseSensitiveValues = true;
                    caseBasedOnUpperExpression = true;
                }
            }
            // для mssql регистрозависимое сравнение выполняется с использованием collation
            else if (caseSensitiveMssql)
            {
                caseSensitiveFieldName = fieldName;
                // The collation name here must match SqlServerFeatures.CaseSensitiveCollationName.
                newItems = newItems.Select(x => $"{builder.Escape(x)} {_collate} SQL_LATIN1_GENERAL_CP1_CS_AS");
                caseSensitiveValues = false;
            }

            if (caseSensitiveFieldName == null)
            {
                caseSensitiveFieldName = fieldName;
            }

            // The Where and Select calls above never return null, so this branch cannot replace
            // the filtered set with the raw input.
            if (newItems == null)
            {
                newItems = fieldValues;
            }

            return termBlock.AddOneOfTerm(caseSensitiveFieldName, newItems, parameterType, not, caseBasedOnUpperExpression, caseSensitiveValues, false);
        }

        /// <summary>
        /// Добавляет условие для поля <paramref name="first"/> с использованием операции сравнения <paramref name="operation"/> со значением <paramref name="second"/>
        /// (также для строкового поля <paramref name="second"/>)
        /// <para/>
        /// - если сравнение регистронезависимое, учитывая особенности платформы, значения приводятся к сравниваемому виду;
        /// <para/>
        /// - если нет, для SQL Server используется регистрозависимое правило сравнения, для остальных платформ значения передаются как есть.
        /// </summary>
        public static Term AddStringComparison(this TermBlock termBlock, string first, string operation, string second, bool caseInsensitive = true)
        {
            string newFirst, newSecond;
            var builder = termBlock.DatabaseGateway;
            var functions = builder.SystemFunctions;

            var serverType = termBlock.DatabaseServerType;
            var mssql = serverType == DatabaseServerType.SqlServer;
            var oracle = serverType == DatabaseServerType.Oracle;
            var postgres = serverType == DatabaseServerType.PostgreSql;

            bool hasCaseInsensitiveCollation = builder.Features.IsSupported_CaseInsensitiveCollation;

            if (caseInsensitive)
            {
                // на oracle, а также на postgres без регистронезависимого collation, значения приводятся к верхнему регистру
                if (oracle || (postgres && !hasCaseInsensitiveCollation))
                {
                    newFirst = GetUpperCaseValue(functions, first);
                    newSecond = GetUpperCaseValue(functions, second);
                    // On Oracle a REGEXP_LIKE operation is rewritten as a function call on both
                    // upper-cased sides. The operation and the right side are then cleared, so the
                    // term holds the whole predicate in its first part.
                    if (oracle && operation.EndsWith("REGEXP_LIKE", StringComparison.OrdinalIgnoreCase))
                    {
                        newFirst = termBlock.Query.SysFunc.RegexpLike(newFirst, newSecond);
                        operation = string.Empty;
                        newSecond = string.Empty;
                    }
                }
                else
                {
                    newFirst = first;
                    newSecond = second;
                    // If the operation already ignores case, no collation is added. Otherwise the
                    // right side gets the case-insensitive collation.
                    if (postgres && !builder.IsCaseInsensitiveOperation(operation))
                    {
                        newSecond = $"{second} COLLATE dbo.CASE_INSENSITIVE_COLLATION";
                    }
                }
            }
            else
            {
                // A case-sensitive comparison on SQL Server adds the case-sensitive collation only
                // to operations that would otherwise ignore case. Every other case is passed
                // through unchanged.
                if (mssql && builder.IsCaseInsensitiveOperation(operation))
                {
                    newFirst = first;
                    newSecond = $"{second} COLLATE SQL_LATIN1_GENERAL_CP1_CS_AS";
                }
                else
                {
                    return termBlock.AddTerm(first, operation, second);
                }
            }

            return termBlock.AddTerm(newFirst, operation, newSecond);
        }

        /// <summary>
        /// Добавляет условие для поля <paramref name="fieldName"/> таблицы <paramref name="tableName"/> с использованием операции сравнения <paramref name="operation"/> со значением <paramref name="second"/>
        /// <para/>
        /// - если сравнение регистронезависимое, учитывая особенности платформы, значения приводятся к сравниваемому виду;
        /// <para/>
        /// - если нет, для SQL Server используется регистрозависимое правило сравнения, для остальных платформ значения передаются как есть.
        /// </summary>
        public static Term AddStringComparison(this TermBlock termBlock, string tableName, string fieldName, string operation, string second, bool caseInsensitive = true)
        {
            string firstName = termBlock.DatabaseGateway.Naming.GetFieldName(tableName, fieldName);
            return AddStringComparison(termBlock, firstName, operation, second, caseInsensitive);
        }

        /// <summary>
        /// Добавляет условие для поля <paramref name="parameterInfo"/> таблицы <paramref name="tableName"/> с использованием операции сравнения <paramref name="operation"/> со значением <paramref name="second"/>
        /// <para/>
        /// - если платформа поддерживает регистронезависимые строки или поле является clob в oracle, добавляется условие равенства;
        /// <para/>
        /// - иначе, учитывая особенности платформы, значения приводятся к сравниваемому виду.
        /// </summary>
        public static Term AddStringComparison(this TermBlock termBlock, string tableName, ParameterInfo parameterInfo, string operation, string second, bool caseInsensitive = true)
        {
            // в случае clob в oracle строковые операции без конвертаций не работают
            bool clobInOracle = termBlock.DatabaseServerType == DatabaseServerType.Oracle && parameterInfo.IsClob();

            // Platforms with case-insensitive strings, and Oracle CLOB fields, get a plain Equal
            // term. The given operation and caseInsensitive are ignored in that case.
            if (termBlock.DatabaseGateway.Features.IsSupported_CaseInsensitiveStrings || clobInOracle)
            {
                return termBlock.AddTerm(tableName, parameterInfo, OperationType.Equal, second);
            }

            return AddStringComparison(termBlock, tableName, parameterInfo.FieldName, operation, second, caseInsensitive);
        }

        /// <summary>
        /// Добавляет условие для поля <paramref name="field"/> таблицы <paramref name="table"/> с использованием операции сравнения <paramref name="operation"/> со значением <paramref name="second"/>
        /// <para/>
        /// - если сравнение регистронезависимое, учитывая особенности платформы, значения приводятся к сравниваемому виду;
        /// <para/>
        /// - если нет, для SQL Server используется регистрозависимое правило сравнения, для остальных платформ значения передаются как есть.
        /// </summary>
        public static Term AddStringComparison(this TermBlock termBlock, ParameterGroup table, ParameterInfo field, string operation, string second, bool caseInsensitive = true)
        {
            string tableName = termBlock.Query.Field(table, field, 0);
            return AddStringComparison(termBlock, tableName, operation, second, caseInsensitive);
        }

        /// <summary>
        /// NULL, an empty value, or a value that already starts with the upper function is returned
        /// as is, so nothing is wrapped twice.
        /// </summary>
        private static string GetUpperCaseValue(SystemFunctions functions, string value)
        {
            if (string.IsNullOrEmpty(value) || string.Equals(value, "NULL", StringComparison.OrdinalIgnoreCase))
                return value;

            // The upper function is built around an empty argument and its closing parenthesis is
            // cut off, which leaves the call prefix. For example, "UPPER()" becomes "UPPER(".
            var upperFunction = functions.Upper(string.Empty);
            upperFunction = upperFunction.Substring(0, upperFunction.Length - 1);

            if (value.StartsWith(upperFunction, StringComparison.OrdinalIgnoreCase))
                return value;

            return functions.Upper(value);
        }
    }
}
