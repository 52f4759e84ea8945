/*
 * Builds the SQL fragments that read an XML attribute or a set of XML nodes out of a column, for
 * SQL Server, PostgreSQL and Oracle, and either returns them or adds them as terms to a TermBlock.
 * Each public method switches on a server type, which it takes from the query's DatabaseGateway or
 * receives as an argument. It calls one of three private builders to render the attribute
 * extraction, then passes that expression, an operator and a right operand to TermBlock.AddTerm or
 * AddOneOfTerm. For PostgreSQL and Oracle scalar and collection comparisons,
 * GetPreparedFirstOperand may wrap the left operand in Lower(NullIf(...)), and GetValueAsString
 * produces the right operand. Both sides lowercase Guid values so that they compare equal. Every
 * public method throws for a server type it does not handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Terms.XML
{
	public static class XMLTermFactory
    {
        #region CompareValue

        /// <summary>
        /// Adds a comparison of one XML attribute against a scalar value. On SQL Server with an
        /// xml-typed column, the comparison moves into an XQuery exist() predicate and the term
        /// requires exist() to equal 1. On SQL Server without an xml-typed column, value() extracts
        /// the attribute and SQL compares it. On Oracle and PostgreSQL, the extracted attribute is
        /// compared after Guid normalisation, and a null right operand becomes the gateway's
        /// NullValueString.
        /// </summary>
        public static void AddXmlTermCompareValue(
            TermBlock termBlock,
            bool isXmlDataType,
            string xmlTableAlias,
            string fieldName,
            string XQuery_FieldType,
            string XQuery_ElementPath,
            string XQuery_AttributeName,
            OperationType operationType,
            object value,
            ParameterTypeId valueTypeId)
        {
            var query = termBlock.Query;
            DatabaseGateway dbGateway = query.Database;
            DatabaseServerType serverType = dbGateway.DatabaseServer;
            // The SQL operator is always resolved for VarChar, whatever valueTypeId is; only the
            // non-xml SQL Server branch uses valueTypeId, and only when it escapes the value.
            string stringOperation = dbGateway.GetOperation(operationType, ParameterTypeId.VarChar);
            if (serverType == DatabaseServerType.SqlServer)
            {
                if (isXmlDataType)
                {
                    string xqueryOperation = dbGateway.GetXmlOperation(operationType, ParameterTypeId.VarChar);
                    // A null value is searched as an empty string. PrepareStringSQL processes the
                    // text because it is placed inline in the single-quoted XQuery literal and is
                    // not bound as a parameter.
                    string searchString = SelroLia.DOCs.Common.Helpers.StringsDatabaseHelper.PrepareStringSQL(value?.ToString() ?? string.Empty);
                    string xqueryPredicateCondition = xqueryOperation + '"' + searchString + '"';
                    // The predicate is the operator text followed at once by the double-quoted
                    // value inside square brackets, so exist() returns 1 when at least one
                    // attribute at that path satisfies it. This branch does not apply the leading
                    // '//' handling that the private builders do.
                    var term = xmlTableAlias + ".X.exist('" + $"(/{XQuery_ElementPath}/@{XQuery_AttributeName})[{xqueryPredicateCondition}]" + "')";
                    termBlock.AddTerm(term, OperationType.Equal, termBlock.Query.Escape(1));
                    return;
                }

                string xmlValue = MsSqlGetXmlAttributeValue(xmlTableAlias,
                    fieldName,
                    XQuery_ElementPath,
                    XQuery_AttributeName,
                    XQuery_FieldType);
                // In this SQL Server branch the value is escaped with its own valueTypeId, unlike
                // the Oracle and PostgreSQL branch, which goes through GetValueAsString.
                termBlock.AddTerm(xmlValue, stringOperation, query.Escape(value, valueTypeId));
                return;
            }

            string getXmlAttributeValue;
            if (serverType == DatabaseServerType.Oracle)
            {
                getXmlAttributeValue = OracleGetXmlAttributeValue(xmlTableAlias,
                    fieldName,
                    XQuery_ElementPath,
                    XQuery_AttributeName);
            }
            else if (serverType == DatabaseServerType.PostgreSql)
            {
                getXmlAttributeValue = PgGetXmlAttributeValue(xmlTableAlias,
                    fieldName,
                    XQuery_ElementPath,
                    XQuery_AttributeName);
            }
            else
            {
                // A server other than the three handled ones gets PlatformNotSupportedException
                // here and in the collection variant; the remaining public methods throw
                // ArgumentException instead.
                throw new PlatformNotSupportedException(serverType.EnumToString());
            }

            // For a scalar value, GetPreparedFirstOperand wraps the expression only when the value
            // is a Guid. A string, a number or null leaves the expression exactly as extracted.
            getXmlAttributeValue = GetPreparedFirstOperand(query, getXmlAttributeValue, operationType, value, out _);
            var valueAsString = GetValueAsString(query, operationType, value);
            // valueAsString is null only for Is or IsNot with a null or DBNull value. In that case
            // the explicit NULL literal of the gateway becomes the right operand.
            if (valueAsString != null)
                termBlock.AddTerm(getXmlAttributeValue, stringOperation, valueAsString);
            else termBlock.AddTerm(getXmlAttributeValue, stringOperation, dbGateway.ValuesManager.NullValueString);
        }

        /// <summary>
        /// Extension overload for callers that already have the operator text and the escaped right
        /// operand. It only renders the extraction for the current server and adds the term, with
        /// no exist() form, no Guid lowercasing and no NULL substitution. An unknown server raises
        /// ArgumentException.
        /// </summary>
        public static void AddXmlTermCompareValue(this TermBlock termBlock,
            string xmlTableAlias,
            string fieldName,
            string XQuery_FieldType,
            string XQuery_ElementPath,
            string XQuery_AttributeName,
            string stringOperation,
            string valueAsString)
        {
            var serverType = termBlock.Query.Database.DatabaseServer;
            switch (serverType)
            {
                case DatabaseServerType.SqlServer:
                    string xmlValue = MsSqlGetXmlAttributeValue(xmlTableAlias,
                        fieldName,
                        XQuery_ElementPath,
                        XQuery_AttributeName,
                        XQuery_FieldType);
                    termBlock.AddTerm(xmlValue, stringOperation, valueAsString);
                    break;
                case DatabaseServerType.PostgreSql:
                    string getXmlAttributeValue = PgGetXmlAttributeValue(xmlTableAlias,
                        fieldName,
                        XQuery_ElementPath,
                        XQuery_AttributeName);
                    termBlock.AddTerm(getXmlAttributeValue, stringOperation, valueAsString);
                    break;
                case DatabaseServerType.Oracle:
                    string attributeValue = OracleGetXmlAttributeValue(xmlTableAlias,
                        fieldName,
                        XQuery_ElementPath,
                        XQuery_AttributeName);
                    termBlock.AddTerm(attributeValue, stringOperation, valueAsString);
                    break;
                default:
                    throw new ArgumentException(String.Format("serverType = {0}", serverType));
            }
        }
        #endregion

        #region ValueInCollection
        /// <summary>
        /// Adds an IN or NOT IN test of an XML attribute against a collection. Only IsNotOneOf
        /// selects the negated form; any other operation type is treated as IN.
        /// </summary>
        public static void AddXmlTermValueInCollection(
            TermBlock termBlock,
            bool isXmlDataType, 
            string xmlTableAlias,
            string fieldName,
            string XQuery_FieldType,
            string XQuery_ElementPath,
            string XQuery_AttributeName,
            OperationType operationType,
            ICollection collection,
            ParameterTypeId valueTypeId)
        {
            var query = termBlock.Query;
            DatabaseGateway gateway = query.Database;
            DatabaseServerType serverType = gateway.DatabaseServer;
            bool isNotIn = operationType == OperationType.IsNotOneOf;

            if (serverType == DatabaseServerType.SqlServer)
            {
                if (isXmlDataType)
                {
                    string xqueryOperation = gateway.GetXmlOperation(operationType, ParameterTypeId.VarChar);
                    // Each element is prepared, wrapped in double quotes and prefixed with the
                    // XQuery operator, and the pieces are joined with " or ". A single exist()
                    // call therefore tests all values at once.
                    string xqueryPredicateCondition = collection.JoinCollectionWithPrepareSQL(xqueryOperation,
                        " " + "OR".ToLower() + " ",
                        '"'.ToString(), '"'.ToString());
                    // The emptiness check runs after the join. An empty collection, or one whose
                    // joined text is blank, throws rather than producing an empty XQuery
                    // predicate.
                    if (collection.Count == 0 || String.IsNullOrWhiteSpace(xqueryPredicateCondition))
                    {
                        throw new ArgumentException("Empty collection or search string");
                    }

                    var predicate =
                        $"{xmlTableAlias}.X.exist('(/{XQuery_ElementPath}/@{XQuery_AttributeName})[{xqueryPredicateCondition}]')";
                    // NOT IN is expressed as exist() equal to 0, and IN as exist() equal to 1, so
                    // the same predicate text serves both cases.
                    string queryExist = (string)query.Escape(isNotIn ? 0 : 1);
                    termBlock.AddTerm(predicate, OperationType.Equal, queryExist);
                }
                else
                {
                    string xmlValue = MsSqlGetXmlAttributeValue(xmlTableAlias,
                        fieldName,
                        XQuery_ElementPath,
                        XQuery_AttributeName,
                        XQuery_FieldType);
                    // For a column that is not xml-typed, the extracted value goes into an
                    // ordinary one-of term typed by valueTypeId, with isNotIn choosing the
                    // negation.
                    termBlock.AddOneOfTerm(xmlValue, collection, valueTypeId, isNotIn);
                }

                return;
            }

            string getXmlAttributeValue;
            if (serverType == DatabaseServerType.Oracle)
            {
                getXmlAttributeValue = OracleGetXmlAttributeValue(xmlTableAlias,
                    fieldName,
                    XQuery_ElementPath,
                    XQuery_AttributeName);
            }
            else if (serverType == DatabaseServerType.PostgreSql)
            {
                getXmlAttributeValue = PgGetXmlAttributeValue(xmlTableAlias,
                    fieldName,
                    XQuery_ElementPath,
                    XQuery_AttributeName);
            }
            else
            {
                throw new PlatformNotSupportedException(serverType.EnumToString());
            }

            // Only Guid or string collections yield a prepared collection; for other element types
            // it stays null and the original collection with its type id is used instead.
            getXmlAttributeValue = GetPreparedFirstOperand(termBlock.Query, getXmlAttributeValue, operationType, collection, out IEnumerable<string> preparedCollection);
            // The prepared sequence is passed without valueTypeId. For Guid input it is a deferred
            // Select, so the lowercasing happens only when AddOneOfTerm enumerates it.
            if (preparedCollection != null)
                termBlock.AddOneOfTerm(getXmlAttributeValue, preparedCollection, isNotIn, true);
            else termBlock.AddOneOfTerm(getXmlAttributeValue, collection, valueTypeId, isNotIn);
        }


        /// <summary>
        /// Matches the extracted attribute against the rows of a subquery and returns the created
        /// OneOfTerm. This variant has no negation flag and no Guid normalisation, and an unknown
        /// server throws ArgumentException.
        /// </summary>
        public static OneOfTerm AddXmlTermValueInCollection(
            TermBlock termBlock,
            string xmlTableAlias,
            string fieldName,
            string XQuery_FieldType,
            string XQuery_ElementPath,
            string XQuery_AttributeName,
            SelectQueryBuilder select)
        {
            DatabaseServerType serverType = termBlock.Query.Database.DatabaseServer;
            switch (serverType)
            {
                case DatabaseServerType.SqlServer:
                    string xmlValue = MsSqlGetXmlAttributeValue(xmlTableAlias,
                        fieldName,
                        XQuery_ElementPath,
                        XQuery_AttributeName,
                        XQuery_FieldType);
                    return termBlock.AddOneOfTerm(xmlValue, select);
                case DatabaseServerType.PostgreSql:
                {
                    string getXmlAttributeValue = PgGetXmlAttributeValue(xmlTableAlias,
                        fieldName,
                        XQuery_ElementPath,
                        XQuery_AttributeName);
                    return termBlock.AddOneOfTerm(getXmlAttributeValue, select);
                }

                case DatabaseServerType.Oracle:
                    string attributeValue = OracleGetXmlAttributeValue(xmlTableAlias,
                        fieldName,
                        XQuery_ElementPath,
                        XQuery_AttributeName);
                    return termBlock.AddOneOfTerm(attributeValue, select);
                default:
                    throw new ArgumentException(String.Format("serverType = {0}", serverType));
            }
        }

        #endregion

        #region GetXmlValue
        /// <summary>
        /// Returns only the attribute extraction expression for the given server and does not touch
        /// any TermBlock. It applies the same leading '//' handling as the comparison methods, so
        /// the text matches what they would compare.
        /// </summary>
        public static string GetXmlValue(
            DatabaseServerType serverType,
            string xmlTableAlias,
            string fieldName,
            string XQuery_FieldType,
            string XQuery_ElementPath,
            string XQuery_AttributeName)
        {
            
            string getXmlValue;
            switch (serverType)
            {
                case DatabaseServerType.SqlServer:
                    getXmlValue = MsSqlGetXmlAttributeValue(xmlTableAlias,
                        fieldName,
                        XQuery_ElementPath,
                        XQuery_AttributeName,
                        XQuery_FieldType);
                    break;
                case DatabaseServerType.PostgreSql:
                    getXmlValue = PgGetXmlAttributeValue(xmlTableAlias,
                        fieldName,
                        XQuery_ElementPath,
                        XQuery_AttributeName);
                    break;
                case DatabaseServerType.Oracle:
                    getXmlValue = OracleGetXmlAttributeValue(xmlTableAlias,
                        fieldName,
                        XQuery_ElementPath,
                        XQuery_AttributeName);
                    break;
                default:
                    throw new ArgumentException(String.Format("serverType = {0}", serverType));
            }

            return getXmlValue;
        }

        #endregion

        /// <summary>
        /// On SQL Server, the column is read through query('.') and the text of its first guid
        /// element is returned as nvarchar(50), wrapped in parentheses. Oracle and PostgreSQL get
        /// the column name back unchanged.
        /// </summary>
        public static string QueryXmlValue(
            DatabaseServerType serverType,
            string columnName)
        {
            string result;
            switch (serverType)
            {
                case DatabaseServerType.SqlServer:
                    result = "(" + columnName + ".query('.').value('guid[1]', 'nvarchar(50)'))";
                    break;
                case DatabaseServerType.Oracle:
                case DatabaseServerType.PostgreSql:
                    result = columnName;
                    break;
                default:
                    throw new ArgumentException(String.Format("serverType = {0}", serverType));
            }

            return result;
        }

        /// <summary>
        /// Возвращает SQL-строку, представляющую собой CROSS APPLY c
        /// запрашиваемым набором значений для заданного Xml-тега
        /// </summary>
        public static string GetCrossApplySql(
            DatabaseServerType serverType,
            string crossApplyColumnAlias,
            string xmlTableAlias,
            string fieldName,
            string XQuery_FieldName)
        {
        
            // Каждая спека парсера XML на текст SQL разная)
            string xmlTag = XQuery_FieldName.Split('/').Last();
            // xmlTag is the last path segment: Doc/Items/Item gives Item. Only PostgreSQL and
            // Oracle use xmlTag, and only Oracle uses crossApplyColumnAlias. SQL Server returns a
            // nodes() call on the bracketed alias. PostgreSQL calls dbo.f_GetXMLNodeValues with
            // the path rooted at '/' and the double-quoted column cast to xml. Oracle builds an
            // inline subquery: XMLSEQUENCE splits the nodes that match '//' plus the path at any
            // depth, and each node's tag text is exposed as the aliased column.
            switch (serverType)
            {
                case DatabaseServerType.SqlServer:
                    return $"[{xmlTableAlias}].{fieldName}.nodes('({XQuery_FieldName})')";
                case DatabaseServerType.PostgreSql:
                    return $"dbo.f_GetXMLNodeValues('/{XQuery_FieldName}', \"{xmlTableAlias}\".\"{fieldName}\"::xml, '{xmlTag}')";
                case DatabaseServerType.Oracle:
                    return $" (SELECT TO_CHAR(EXTRACTVALUE(VALUE(xml_list), '//{xmlTag}')) AS "
                           + $"{crossApplyColumnAlias} FROM TABLE (XMLSEQUENCE(EXTRACT(XMLType(\"{xmlTableAlias.ToUpper()}\".\"{fieldName}\"), "
                           + $"'//{XQuery_FieldName}'))) xml_list ) ";
                default:
                    throw new ArgumentException(String.Format("serverType = {0}", serverType));
            }
        }

        /// <summary>
        /// Renders the SQL Server xml value() call, which reads the first matching attribute
        /// converted to XQuery_FieldType. Without an alias, the column is used unqualified.
        /// </summary>
        private static string MsSqlGetXmlAttributeValue(
            string xmlTableAlias,
            string fieldName,
            string XQuery_ElementPath,
            string XQuery_AttributeName,
            string XQuery_FieldType)
        {
            if (XQuery_ElementPath.StartsWith("//"))
            {
                // The template adds its own '/', so one slash is dropped from a leading '//'. With
                // attribute Id, Doc/Item yields (/Doc/Item/@Id)[1], and //Doc/Item yields
                // (//Doc/Item/@Id)[1] rather than three slashes.
                XQuery_ElementPath = XQuery_ElementPath.Remove(1, 1);
            }

            if (String.IsNullOrEmpty(xmlTableAlias))
            {
                return $"{fieldName}.value('(/{XQuery_ElementPath}/@{XQuery_AttributeName})[1]', '{XQuery_FieldType}')";
            }
            else
            {
                return $"{xmlTableAlias}.{fieldName}.value('(/{XQuery_ElementPath}/@{XQuery_AttributeName})[1]', '{XQuery_FieldType}')";
            }
        }

        /// <summary>
        /// PostgreSQL form: calls dbo.f_GetXMLAttributeValue with an absolute path and the
        /// double-quoted column cast to xml. The alias may be null or empty, and when present it is
        /// double-quoted and qualifies the column. The '//' handling matches the SQL Server
        /// builder.
        /// </summary>
        private static string PgGetXmlAttributeValue([CanBeNull] string xmlTableAlias, string fieldName, string XQuery_ElementPath, string XQuery_AttributeName)
        {
            if(XQuery_ElementPath.StartsWith("//"))
            {
                XQuery_ElementPath = XQuery_ElementPath.Remove(1, 1);
            }

            if (String.IsNullOrEmpty(xmlTableAlias))
            {
                return $"dbo.f_GetXMLAttributeValue('/{XQuery_ElementPath}/@{XQuery_AttributeName}', \"{fieldName}\"::xml)";
            }

            return $"dbo.f_GetXMLAttributeValue('/{XQuery_ElementPath}/@{XQuery_AttributeName}', \"{xmlTableAlias}\".\"{fieldName}\"::xml)";
        }

        /// <summary>
        /// Oracle form: EXTRACTVALUE over XMLTYPE of the column, with the same '//' handling.
        /// Without an alias, the column name is emitted as given. With an alias, the alias is
        /// uppercased and passed through OracleExtensions.AddBracketsForced before it qualifies the
        /// column.
        /// </summary>
        private static string OracleGetXmlAttributeValue(
            string xmlTableAlias,
            string fieldName,
            string XQuery_ElementPath,
            string XQuery_AttributeName)
        {
            if (XQuery_ElementPath.StartsWith("//"))
            {
                XQuery_ElementPath = XQuery_ElementPath.Remove(1, 1);
            }

            if (String.IsNullOrEmpty(xmlTableAlias))
            {
                return $"EXTRACTVALUE(XMLTYPE({fieldName}), '/{XQuery_ElementPath}/@{XQuery_AttributeName}')";
            }
            else
            {
                xmlTableAlias = OracleExtensions.AddBracketsForced(xmlTableAlias.ToUpper());
                return $"EXTRACTVALUE(XMLTYPE({xmlTableAlias}.{fieldName}), '/{XQuery_ElementPath}/@{XQuery_AttributeName}')";
            }
        }

        /// <summary>
        /// Обработать значение в соответствии с выбранной для данной БД операции сравнения  
        /// </summary>
        /// <param name="firstValue">SQL-Value первого операнда к обработке (операнды без скобок для целостности логики OR)</param>
        /// <param name="operationType">Тип операции сравнения двух операндов</param>
        /// <param name="secondValue">Простое значение или коллекция значений (любой коллекции с пост. типом бд)</param>
        /// <returns>Готовая к вставке в SQL-запрос конструкция для левого операнда</returns>
        /// <remarks>
        /// Не готово для XmlDataType
        /// </remarks>
        private static string GetPreparedFirstOperand(
            Query query,
            string firstValue,
            OperationType operationType,
            object secondValue,
            out IEnumerable<string> preparedCollection)
        {
            DatabaseGateway gateway = query.Database;
            SystemFunctions sf = gateway.SystemFunctions;

			#region Заменяем пустую строку на NULL 
			// Пустая строка един. значение по неоднозначному SQL-стандарту ⇒ делаем спец. случай.
			// Решили в SQL-запросах использовать симметричность пустых переметров и NULL (лучшая совместимость с StaticEvaluator)
		
            // Преобразуем операнд в null, если совпал с пустой строкой, 
            // т.к. пустая строка и NULL считаются одинаковыми значениями (симметричность)
			#endregion

            preparedCollection = null;
            // Only a non-empty collection is inspected. Guid elements become lowercased strings,
            // and string elements are used as they are. An empty collection, or one with another
            // element type, leaves preparedCollection null.
            if (secondValue is ICollection col && col.Count > 0)
            {
                if (col is ICollection<Guid> guidCol)
                {
                    preparedCollection = guidCol.Select(x => $"{x}".ToLower());
                }
                else if(col is ICollection<string> stringCol)
                {
                    preparedCollection = stringCol;
                }
            }
            
            // Wrapping happens only for a scalar Guid or a prepared collection. Anything else
            // returns the expression untouched, so plain strings and numbers are compared as
            // extracted.
            if(!(secondValue is Guid) && preparedCollection == null)
            {
                return firstValue;
            }

            // Приводим к одному регистру для регистронезависимого сравнения без LIKE
            var leftOperand = query.Escape(gateway.ValuesManager.BasicEmptyStringValue);
            // NullIf turns an attribute that equals the escaped empty-string value into NULL.
            // Lower then makes the result comparable with the lowercased Guid text from
            // GetValueAsString or preparedCollection. Elements of a string collection are not
            // lowercased here.
            string leftOp = sf.NullIf(firstValue, leftOperand);
            return sf.Lower(leftOp);
        }
        
        /// <summary>
        /// Produces the escaped right operand for the Oracle and PostgreSQL scalar comparison. Is
        /// and IsNot accept only null or DBNull and return null, so the caller substitutes
        /// NullValueString; a non-null value with them throws. Every other operation is escaped by
        /// ValuesToEscapedConverter after the server-specific adjustments below.
        /// </summary>
        private static EscapedValue GetValueAsString(Query query, OperationType operationType, object value)
        {
            DatabaseGateway dbGateway = query.Database;
            switch (operationType) 
            {
                // Для NULL заменяем на 'Явное' значение NULL
                // Нужно заменить, к примеру: ... == NULL → ... IS NULL
                case OperationType.Is:
                case OperationType.IsNot:
                    if (value == null || value == DBNull.Value)
                    {
                        return null;
                    }

                    throw new InvalidOperationException(SelroLia.DOCs.ServerResources.Strings.Texts.IsIsNotOperatorIncompatibleWithGivenTypeOfOperand);
            }

            if (dbGateway.DatabaseServer == DatabaseServerType.PostgreSql)
            {
                //PostgreSql очень чувствительна к кавычкам XQuery: заменяем " на \" для стабильности
                if (value is string text && !String.IsNullOrEmpty(text))
                {
                    // Only non-empty strings on PostgreSQL are changed; for example, the text a"b
                    // becomes a\"b.
                    value = text.Replace("\"", "\\\"");
                }
            }

            if(value is Guid guid)
            {
                // A Guid is turned into its default hyphenated text and kept lowercase, so it
                // matches the Lower() that GetPreparedFirstOperand applied to the left operand.
                value = $"{guid}".ToLower();
            }

            return ValuesToEscapedConverter.Escape(query, value, true);
        }
    }
}
