namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Search;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.Database.Terms;
    using SelroLia.DOCs.Database.Select.Fields;
    using LinkType = SelroLia.DOCs.Data.LinkType;

    public abstract partial class BaseReferenceDataReader : PageReader<DynamicDataSet>
    {
        #region Private methods

        /// <summary>
        /// Обработка фильтрации подчиненных. Необходимо выбрать алиасы, используемые в запросе.
        /// Сначала добавляются алиасы для таблиц до уровня подчиненного включительно. Затем, при наличии
        /// между главной таблицей и подчиненным таблицы отношений, добавляются алиасы для уровней выше подчиненного.
        /// </summary>
        /// <param name="args"> Аргументы. </param>
        /// <param name="context"> Контекст. </param>
        private void BuildFilterLinkedObjects(AddGroupTermsArgs args, SearchFieldParameterContext context)
        {
            // The alias list lives on the main query context, so several linked-field filters on
            // one query share it; the as cast yields null when nothing is stored under the key
            // yet.
            List<string> aliases = args.MainQuery.GetContextItem(QueryContextKeys.SelectIncludedQualifiers) as List<string>;
            if (aliases == null)
            {
                // Capacity 3 matches the at most three aliases one call adds; the list grows when
                // several calls share it.
                aliases = new List<string>(3);
                args.MainQuery.SetContextItem(QueryContextKeys.SelectIncludedQualifiers, aliases);
            }

            // The first alias uses the path exactly as given, over its full length, which reaches
            // down to the slave level.
            string curAlias = AliasBuilder.BuildForPath(GroupsGateway, context.Field.PathToParameter, context.Field.PathToParameter.Count);

            // Each Contains check keeps an alias only once, even when several filters or steps
            // produce the same one.
            if (!aliases.Contains(curAlias))
            {
                aliases.Add(curAlias);
            }

            // Works on a copy so that rewriting entries below leaves context.Field.PathToParameter
            // unchanged.
            List<int> path = new List<int>(context.Field.PathToParameter);

            // Для подчиненных справочников во вложенной структуре берем родительскую группу непосредственно за подчиненным
            // для корректного формирования алиаса
            if (path.Count > 1)
            {
                // The first entry is taken as the slave group, and signs are ignored when
                // comparing, so entries that differ only in sign count as the same group.
                int slaveGroupId = Math.Abs(path[0]);

                // Each later entry equal to the slave group is replaced by its hierarchy group id,
                // or removed when there is none. Example: path [5, 7, -5] with a hierarchy group 9
                // for group 5 becomes [5, 7, 9]; with no hierarchy group it becomes [5, 7].
                int i = 1;
                while (i < path.Count)
                {
                    if (Math.Abs(path[i]) == slaveGroupId)
                    {
                        ParameterGroup hierarchyGroup = GroupsGateway.GetHierarchyGroup(slaveGroupId);

                        if (hierarchyGroup == null)
                        {
                            path.RemoveAt(i);
                            // After RemoveAt the next entry has shifted into position i, so i is
                            // not advanced here.
                            continue;
                        }

                        path[i] = hierarchyGroup.Key.Id;
                    }

                    i++;
                }
            }

            // When the rewritten path has more than two entries, the alias over its first two
            // entries is also needed, covering the level between the main table and the slave.
            if (path.Count > 2)
            {
                curAlias = AliasBuilder.BuildForPath(GroupsGateway, path, 2);

                if (!aliases.Contains(curAlias))
                {
                    aliases.Add(curAlias);
                }
            }

            // The alias over the whole rewritten path; when nothing was rewritten it equals the
            // first alias and the Contains check skips it.
            curAlias = AliasBuilder.BuildForPath(GroupsGateway, path, path.Count);

            if (!aliases.Contains(curAlias))
            {
                aliases.Add(curAlias);
            }

            // Passes the hierarchy-table filter flag from the context to the main query under its
            // own key.
            args.MainQuery.SetContextItem(QueryContextKeys.FilterByHierarchyTable, context.FilterByHierarchyTable);
            args.MainQuery.SetContextItem(QueryContextKeys.SelectIncludedQualifiers, aliases);
        }

        #endregion // Private methods

        #region Private semi-auto methods

        /// <summary>
        /// Adds the SQL condition for one search term. termBlockInWhere receives terms written
        /// directly; searchFieldResult describes the left-hand field; secondSearchFieldResult is
        /// required only when the context carries a second search field. Throws
        /// NotSupportedException for a list operation without a value list or an unknown second
        /// operand, ArgumentNullException when the second field result is missing, and
        /// InvalidOperationException when a condition must be added but none was built or a list
        /// operand has no values.
        /// </summary>
        private void FillTermBlock(
            SelectQueryBuilder mainQuery,
            AddGroupTermsArgs args,
            SearchFieldParameterContext context,
            TermBlock termBlockInWhere,
            SearchTerm term,
            SearchField field,
            SearchFieldResult searchFieldResult,
            SearchFieldResult secondSearchFieldResult)
        {
            // Holds the escaped operand of the literal-value comparison, which later steps may
            // replace with a date sentinel or a time expression.
            object value = null;

            // defaultValue is the literal operand, rewritten per operation before use; dd holds
            // the values of a list operation.
            DynamicData defaultValue = null;
            DynamicData dd = null;

            // Values are escaped against the target block's own query when it is a QueryBuilder,
            // otherwise against args.Query.
            var escapeQuery = termBlockInWhere.Query as QueryBuilder ?? args.Query;

            DatabaseServerType db = Database.DatabaseServer;
            bool isMSSQL = db == DatabaseServerType.SqlServer;
            bool isPostgreSQL = db == DatabaseServerType.PostgreSql;
            // Decides at the end whether defaultTermBlock is added; it starts false when the
            // context asks not to add the filter term, and branches that write their own terms set
            // it false.
            bool prepareAsCondition = !context.AvoidAddingFilterTermToSearchQuery;

            DatabaseValuesManager valuesManager = Database.ValuesManager;
            // The minimum and maximum date strings and the null literal are used below for the
            // creation and modification date cases.
            string minDateTime = valuesManager.DateTimeMinValue;
            string maxDateTime = valuesManager.DateTimeMaxValue;
            string nullValue = valuesManager.NullValueString;

            ParameterTypeId paramType = searchFieldResult.ParameterType;
            ParameterInfo paramInfo = searchFieldResult.ParameterInfo;
            string paramName = searchFieldResult.ParameterName;
            bool isNormalizedParam = searchFieldResult.IsNormalizedParameter;
            ParameterGroup paramGroup = searchFieldResult.Group;
            // Every path that does not throw reaches the end of the method, where these appendix
            // terms are added under the result block.
            TermBlock parameterizationCondition = context.AppendixTerms;

            #region prepare some variables

            SearchTargets searchTarget = field.SearchTarget;

            bool? termCaseInsensitive = term.CaseInsensitive;
            // An unset case flag counts as case-insensitive here, while the raw nullable value is
            // still passed to GetOperation and ThrowIfCaseInsensitiveForStringIsNull.
            bool caseInsensitive = termCaseInsensitive ?? true;

            SystemFields systemField = searchFieldResult.SystemField;
            bool isSystemField = systemField != SystemFields.Undefined;
            // Revision-name system fields get an extra empty-string condition in the Is/IsNot
            // handling below.
            bool isSystemRevisionNameField = isSystemField && SystemRevisionNameFields.GetFields().Contains(systemField);

            #region extra parameter for extracting typed objects

            TermBlock defaultTermBlock = null;

            // Structure-type searches start with a condition TypeID = field.ParameterId. Branches
            // that later assign a new block (value lists, second search field, cross-link value,
            // multi-valued list, user name) replace it; the literal-value comparison keeps it,
            // since it creates a block only when none exists.
            if (searchTarget == SearchTargets.StructureTypes)
            {
                string fieldNameTypeID = Field(searchFieldResult.Alias, "TypeID");

                defaultTermBlock = new TermBlock(escapeQuery, LogicalOperatorType.And, string.Empty, string.Empty);
                defaultTermBlock.AddTerm(fieldNameTypeID, OperationType.Equal, field.ParameterId);
            }

            #endregion
            #endregion

            OperationType operation = term.Operation;

            switch (operation)
            {
                #region List
                // Both list operations require the second operand to be a ValueListOperand.
                case OperationType.IsOneOf:
                case OperationType.IsNotOneOf:
                    #region prepare search operands

                    ValueListOperand secondAsList = term.Second as ValueListOperand;

                    if (secondAsList == null)
                    {
                        throw new NotSupportedException();
                    }

                    dd = secondAsList.Values;

                    string aliasForListTermBlock = searchFieldResult.Alias;

                    #endregion // prepare search operands

                    #region CrossLinks differently

                    // Many-to-many groups searched by an int SlaveID column match cross-link rows,
                    // so the list is turned into terms on the slave group and slave id columns.
                    if (dd != null && paramGroup.LinkType == LinkType.ManyToMany &&
                        paramName.EndsWith(Field(Fields.CrossLinks.SlaveID)) && paramType == ParameterTypeId.Int)
                    {
                        bool isContains = term.Operation == OperationType.IsOneOf;

                        // Mixed-type lists hold "{group/id}" strings. IsOneOf yields an OR of
                        // (SlaveGroupID = g AND SlaveID = id) per value; IsNotOneOf yields its
                        // negation, an AND of (SlaveGroupID <> g OR SlaveID <> id). Example:
                        // "{12/345}" gives group 12 and slave id 345.
                        if (dd.Type == DynamicDataType.ListOfMoreThanOneTypes)
                        {
                            TermBlock rootInnerTermBlock = termBlockInWhere.AddBlock(isContains ? LogicalOperatorType.Or : LogicalOperatorType.And);

                            List<string> values = dd.GetList<string>();

                            if (!values.IsNullOrEmpty())
                            {
                                foreach (string slaveValue in values)
                                {
                                    TermBlock innerTerms = rootInnerTermBlock.AddBlock(isContains ? LogicalOperatorType.And : LogicalOperatorType.Or);

                                    var operationType = isContains ? OperationType.Equal : OperationType.NotEqual;

                                    // Text between "{" and "/" is the group, text between "/" and
                                    // "}" is the slave id, with 0 passed as the fallback value.
                                    int slaveGroupId = ValuesHelper.GetInt32Value(StringsHelper.ExtractFrom(slaveValue, "{", "/"), 0);
                                    int slaveId = ValuesHelper.GetInt32Value(StringsHelper.ExtractFrom(slaveValue, "/", "}"), 0);

                                    innerTerms.AddTerm(aliasForListTermBlock, Fields.CrossLinks.SlaveGroupID, operationType, slaveGroupId);
                                    innerTerms.AddTerm(paramName, operationType, slaveId);
                                }
                            }
                        }
                        else
                        {
                            // A single-type list is read as slave ids and goes into one one-of
                            // term, whose Not flag is set for IsNotOneOf.
                            var slaveIds = dd.GetList<int>();
                            termBlockInWhere.AddOneOfTerm(paramName, slaveIds, false, false, true).Not = !isContains;
                        }

                        // These terms already sit in termBlockInWhere, so the final add is
                        // skipped.
                        prepareAsCondition = false;
                    }
                    #endregion // CrossLinks differently

                    else if (prepareAsCondition)
                    {
                        // A list operand without values throws here; otherwise the list's unique
                        // values are used.
                        var dynamicDataValues = dd?.GetUniqueValues() ?? throw new InvalidOperationException("GetUniqueValues");

                        IEnumerable values = dynamicDataValues;
                        // A fresh block replaces any structure-type block made earlier.
                        defaultTermBlock = new TermBlock(escapeQuery, LogicalOperatorType.And, string.Empty, string.Empty);

                        IEnumerable escapedValues = null;
                        bool isListTypeValues = true;

                        bool useOrNotForOneOfTerm = term.Operation == OperationType.IsNotOneOf;

                        // For case-insensitive normalized string parameters, each value is escaped
                        // to the parameter's length and wrapped in the normalized-value
                        // expression, then passed with escaping off because it is already escaped.
                        // Other string searches add the whole list through AddOneOfStringTerm, and
                        // break leaves the switch before the generic term.
                        if (ParameterTypeInfo.IsString(paramType))
                        {
                            CommonQueriesBuilder.ThrowIfCaseInsensitiveForStringIsNull(paramType, term.CaseInsensitive);

                            var stringValues = values.Cast<string>();

                            if (caseInsensitive && isNormalizedParam)
                            {
                                escapedValues = stringValues.Select(x => NormalizedParametersGateway.BuildNormalizedValueExpression(
                                    Database,
                                    (string)ValuesToEscapedConverter.EscapeString(escapeQuery, x, paramInfo.Length)));
                                isListTypeValues = false;
                            }
                            else
                            {
                                defaultTermBlock.AddOneOfStringTerm(paramName, stringValues, paramType, caseInsensitive, useOrNotForOneOfTerm);
                                break;
                            }
                        }

                        // Non-string values are passed as they are and escaped by AddOneOfTerm.
                        if (escapedValues == null)
                        {
                            escapedValues = values;
                        }

                        bool isDigitalStructureFilter = isPostgreSQL && useOrNotForOneOfTerm && args.IsDigitalStructureFilter && field.ParameterId == -29;
                        // For IsNotOneOf the useOrNot flag is set, so the negated form of the
                        // one-of term is built.
                        defaultTermBlock.AddOneOfTerm(
                            paramName,
                            escapedValues,
                            paramType,
                            useOrNotForOneOfTerm,
                            escapeValues: isListTypeValues);
                    }
                    break;
                #endregion

                default:
                    #region Column to column

                    // The second operand is checked in this order: a column of the filter's values
                    // table, a second search field from the context, then a literal value or a
                    // source field.
                    var colToColSearchField = term.Second as ColumnSearchField;

                    if (colToColSearchField != null)
                    {
                        DynamicDataTable columnToColumnValuesTable = Settings.Filter.ValuesTable;
                        string columnToColumnColumnName = colToColSearchField.Name;
                        OperationType operatorType = term.Operation;

                        // The column is compared with a column of the filter's values table
                        // through AddDataTableTerm, which works on the query itself, so no
                        // condition is added at the end.
                        AddDataTableTerm(escapeQuery as SelectQueryBuilder, paramName, columnToColumnValuesTable, columnToColumnColumnName, operatorType);
                        prepareAsCondition = false;
                    }
                    else if (context.SecondAsSearchField != null)
                    {
                        // Comparing two parameters needs the resolved result of the second field.
                        if (secondSearchFieldResult == null)
                        {
                            throw new ArgumentNullException("secondSearchFieldResult");
                        }

                        defaultTermBlock = new TermBlock(escapeQuery, LogicalOperatorType.And, string.Empty, string.Empty);

                        // PrepareSearchByParameterAsValue fills the fresh block with the
                        // comparison between the two parameters.
                        PrepareSearchByParameterAsValue(context, defaultTermBlock, searchFieldResult, secondSearchFieldResult);
                    }
                    #endregion

                    else
                    {
                        var valueOperand = term.Second as ValueOperand;

                        if (valueOperand == null)
                        {
                            var sourceSearchField = term.Second as SourceSearchField;
                            if (sourceSearchField == null)
                            {
                                throw new NotSupportedException(term.Second?.GetType().FullName ?? "Second");
                            }

                            // The shared context is repointed at the source field so that
                            // AddSearchFieldParameter adds it to the query; the context keeps
                            // these values after this method returns.
                            context.Term = term;
                            context.Field = sourceSearchField;
                            context.IsLinkSearchQuery = args.IsLinkSearchQuery;

                            SearchFieldResult searchResult = this.AddSearchFieldParameter(context, false);

                            string paramExp = searchResult.ParameterName;
                            searchResult.Alias = Aliases.TryRemapAlias(searchResult.Alias);

                            // Factor and coefficient apply only when they are not zero, factor
                            // first. Example: expression p with factor 2 and coefficient 5 becomes
                            // "((p * 2) + 5)" with the escaped numbers.
                            if (Math.Abs(sourceSearchField.Factor) > double.Epsilon)
                            {
                                paramExp = $"({paramExp} * {escapeQuery.Escape(sourceSearchField.Factor)})";
                            }

                            if (Math.Abs(sourceSearchField.Coefficient) > double.Epsilon)
                            {
                                paramExp = $"({paramExp} + {escapeQuery.Escape(sourceSearchField.Coefficient)})";
                            }

                            // The comparison goes straight into termBlockInWhere, with the
                            // operator text chosen by the database for the type and case flag.
                            termBlockInWhere.AddTerm(paramName, Database.GetOperation(term.Operation, paramType, termCaseInsensitive), paramExp);

                            // When a structure-type block exists it is still added at the end;
                            // otherwise nothing else needs adding.
                            if (defaultTermBlock == null)
                            {
                                prepareAsCondition = false;
                            }
                        }
                        else
                        {
                            #region prepare search operands

                            // Mask operations are flagged once here and used again after
                            // preparation, when the pattern is converted.
                            bool forceUseMaskSearch = operation == OperationType.MatchMask || operation == OperationType.NotMatchMask;

                            // A user-type system field with a user or list operator is searched
                            // through AddUserNameSearchQuery further down.
                            bool isSpecialUserOperation = _userTypes.Contains(systemField) && _userAndValuesListOperatorTypes.Contains(operation);

                            defaultValue = valueOperand.Value;

                            // Equality with no value becomes Is/IsNot. On SQL Server a non-empty
                            // string operand passes through PrepareOperandForLike without added
                            // wildcards.
                            if (operation == OperationType.Equal || operation == OperationType.NotEqual)
                            {
                                if (defaultValue == null)
                                {
                                    operation = operation == OperationType.Equal
                                        ? OperationType.Is
                                        : OperationType.IsNot;
                                }
                                else if (isMSSQL)
                                {
                                    object wrappedValue = defaultValue?.GetWrappedValue();
                                    string stringValue = wrappedValue as string;
                                    if (stringValue != null && !string.IsNullOrEmpty(stringValue))
                                    {
                                        defaultValue = (DynamicData)this.SysFunc.PrepareOperandForLike(wrappedValue, allowEscaping: false, addStart: false, addEnd: false);
                                    }
                                }
                            }
                            else if (operation == OperationType.MatchMask || operation == OperationType.NotMatchMask || forceUseMaskSearch)
                            {
                                // Date and time columns are cast to strings and compared
                                // case-insensitively; every mask search then treats the column as
                                // NVarChar.
                                switch (paramType)
                                {
                                    case ParameterTypeId.Date:
                                    case ParameterTypeId.Time:
                                    case ParameterTypeId.DateTime:
                                        paramName = this.SysFunc.CastDateTimeToString(paramName);
                                        termCaseInsensitive = true;
                                        caseInsensitive = true;
                                        break;
                                }
                                paramType = ParameterTypeId.NVarChar;
                            }
                            else if (operation == OperationType.Is || operation == OperationType.IsNot)
                            {
                                // Is/IsNot on Parameter searches over system or nullable fields
                                // compare with null; every other case becomes =/<> with the
                                // empty-string value. Example: IsNot on a non-nullable text
                                // parameter gives column <> empty string.
                                OperationType emptyStringOperation = operation == OperationType.Is
                                    ? OperationType.Equal
                                    : OperationType.NotEqual;

                                string emptyStringValue = Database.ValuesManager.BasicEmptyStringValue;

                                if (searchTarget == SearchTargets.Parameter && (isSystemField || paramInfo.Nullable))
                                {
                                    defaultValue = null;
                                }
                                else
                                {
                                    operation = emptyStringOperation;
                                    defaultValue = (DynamicData)emptyStringValue;
                                }

                                // Revision-name fields add an AND block under the appendix terms
                                // that compares the column with the empty string, and redirect the
                                // main condition into that block.
                                if (isSystemRevisionNameField)
                                {
                                    TermBlock revisionNameTerms = parameterizationCondition.AddBlock(LogicalOperatorType.And);
                                    revisionNameTerms.AddTerm(paramName, emptyStringOperation, escapeQuery.Escape(emptyStringValue));
                                    context.FilterTermTargetTermBlock = revisionNameTerms;
                                }
                            }
                            else if (operation == OperationType.Like)
                            {
                                // The Like operand gets no added wildcards; non-string columns are
                                // cast to strings, and a null prepared operand turns the search
                                // into IsNot.
                                defaultValue = (DynamicData)this.SysFunc.PrepareOperandForLike(defaultValue?.GetWrappedValue(), allowEscaping: false, addStart: false, addEnd: false);

                                if (!ParameterTypeInfo.IsString(paramType))
                                {
                                    paramName = this.SysFunc.CastToString(paramName);
                                }
                                paramType = ParameterTypeId.NVarChar;

                                if (defaultValue == null)
                                {
                                    operation = OperationType.IsNot;
                                }
                            }
                            else if ((operation == OperationType.EndsWith) || (operation == OperationType.DoesNotEndWith) || (operation == OperationType.NotContain))
                            {
                                object wrappedValue = defaultValue?.GetWrappedValue();

                                // Double and Money columns with no value become Is (EndsWith,
                                // NotContain) or IsNot (DoesNotEndWith). Otherwise a run of
                                // leading zeros collapses to one and commas become dots before the
                                // column is cast to a string. Example: "007,5" gives "07.5", "000"
                                // gives "0", "0,5" stays "0.5".
                                if (paramType == ParameterTypeId.Double || paramType == ParameterTypeId.Money)
                                {
                                    if (wrappedValue == null)
                                    {
                                        operation = operation == OperationType.DoesNotEndWith
                                            ? OperationType.IsNot
                                            : OperationType.Is;
                                    }
                                    else
                                    {
                                        int firstNotZeroCharIndex = 0;
                                        string wrappedValueString = String.Format("{0}", wrappedValue);

                                        if (wrappedValueString[firstNotZeroCharIndex] == '0')
                                        {
                                            while ((firstNotZeroCharIndex + 1 < wrappedValueString.Length) &&
                                                   (wrappedValueString[firstNotZeroCharIndex + 1] == '0'))
                                            {
                                                ++firstNotZeroCharIndex;
                                            }
                                        }

                                        wrappedValue = wrappedValueString.Substring(firstNotZeroCharIndex).Replace(',', '.');
                                        paramName = this.SysFunc.CastMoneyToString(paramName);
                                        paramType = ParameterTypeId.NVarChar;
                                    }
                                }

                                bool isNotStringType = !ParameterTypeInfo.IsString(paramType);

                                // Ends-with searches cast dates to formatted strings and other
                                // non-strings to strings, and add a wildcard only at the start. A
                                // null operand turns EndsWith into IsNot and DoesNotEndWith into
                                // Is.
                                if (operation == OperationType.EndsWith || operation == OperationType.DoesNotEndWith)
                                {
                                    if (paramType == ParameterTypeId.Date
                                        || paramType == ParameterTypeId.DateTime
                                        || paramType == ParameterTypeId.Time)
                                    {
                                        paramName = this.SysFunc.CastDateTimeToFormatedString(paramName);
                                    }
                                    else if (isNotStringType)
                                    {
                                        paramName = this.SysFunc.CastToString(paramName);
                                    }

                                    defaultValue = (DynamicData)this.SysFunc.PrepareOperandForLike(wrappedValue, allowEscaping: false, addStart: true, addEnd: false);

                                    if (defaultValue == null)
                                    {
                                        operation = operation == OperationType.EndsWith
                                            ? OperationType.IsNot
                                            : OperationType.Is;
                                    }

                                    paramType = ParameterTypeId.NVarChar;
                                }
                                else if (operation == OperationType.NotContain)
                                {
                                    if (isNotStringType)
                                    {
                                        paramName = this.SysFunc.CastToString(paramName);
                                    }

                                    // NotContain wraps the operand in wildcards at both ends, and
                                    // a null operand turns the search into IsNot.
                                    defaultValue = (DynamicData)this.SysFunc.PrepareOperandForLike(wrappedValue, allowEscaping: false, addStart: true, addEnd: true);

                                    if (defaultValue == null)
                                    {
                                        operation = OperationType.IsNot;
                                    }

                                    paramType = ParameterTypeId.NVarChar;
                                }
                            }
                            #endregion // prepare search operands

                            // The operator text is chosen only after every rewrite of operation,
                            // type and case flag above.
                            string operationString = Database.GetOperation(operation, paramType, termCaseInsensitive);
                            string aliasaForCommonTermBlock = searchFieldResult.Alias;
                            object wrappedDefaultValue = defaultValue?.GetWrappedValue();

                            string defaultValueString = wrappedDefaultValue?.ToString();

                            #region CrossLinks differently

                            // A many-to-many SlaveID value given as "{group/id}" becomes two terms
                            // with the same operator on SlaveGroupID and SlaveID, and break skips
                            // the generic comparison. Example: "{3/41}" gives group 3 and slave id
                            // 41.
                            if (paramGroup.LinkType == LinkType.ManyToMany && paramType == ParameterTypeId.Int)
                            {
                                if (defaultValueString?.StartsWith('{') == true &&
                                    defaultValueString.EndsWith('}') &&
                                    paramName.EndsWith(Field(Fields.CrossLinks.SlaveID)))
                                {
                                    int slaveGroupId = ValuesHelper.GetInt32Value(StringsHelper.ExtractFrom(defaultValueString, "{", "/"), 0);
                                    int slaveId = ValuesHelper.GetInt32Value(StringsHelper.ExtractFrom(defaultValueString, "/", "}"), 0);

                                    defaultTermBlock = new TermBlock(escapeQuery, LogicalOperatorType.And, string.Empty, string.Empty);
                                    defaultTermBlock.AddTerm(aliasaForCommonTermBlock, Fields.CrossLinks.SlaveGroupID, operationString, slaveGroupId);
                                    defaultTermBlock.AddTerm(paramName, operationString, slaveId);
                                    break;
                                }
                            }
                            #endregion // CrossLinks differently

                            // Multi-valued list parameters (a list type without the SingleValue
                            // flag) searched with a list or user operator are handled by
                            // FillValuesList, and a fresh empty block is kept as defaultTermBlock.
                            if (paramInfo != null && paramInfo.ListType != ParameterValueListType.None && (paramInfo.ListType & ParameterValueListType.SingleValue) != ParameterValueListType.SingleValue && _userAndValuesListOperatorTypes.Contains(operation))
                            {
                                // Fill Separated_List multi-valued
                                defaultTermBlock = new TermBlock(escapeQuery, LogicalOperatorType.And, string.Empty, string.Empty);

                                this.FillValuesList(escapeQuery, paramType, paramInfo, paramName, valueOperand, operation, context);
                            }
                            else
                            {
                                bool isWildCardOperation = false;

                                // Mask patterns are converted per database; only on SQL Server is
                                // the search marked as a wildcard operation.
                                if (forceUseMaskSearch)
                                {
                                    if (isMSSQL)
                                    {
                                        isWildCardOperation = true;
                                        if (defaultValueString != null)
                                        {
                                            defaultValueString = CommonSqlExtensions.PrepareMatchMaskPattern(defaultValueString);
                                        }
                                    }
                                    else if (isPostgreSQL)
                                    {
                                        defaultValueString = CommonSqlExtensions.PrepareMatchMaskPatternForPostgreSql(defaultValueString);
                                    }
                                }

                                if (isSpecialUserOperation)
                                {
                                    defaultTermBlock = new TermBlock(escapeQuery, LogicalOperatorType.And, string.Empty, string.Empty);
                                    this.AddUserNameSearchQuery(defaultTermBlock, systemField, operationString, defaultValueString, isWildCardOperation, searchFieldResult.ParameterName);
                                }
                                else
                                {
                                    // A mask search is first tried directly on the redirect target
                                    // or termBlockInWhere; when it succeeds the redirect is
                                    // cleared and nothing is added at the end, otherwise the
                                    // generic comparison below is used.
                                    if (forceUseMaskSearch && !context.AvoidAddingFilterTermToSearchQuery)
                                    {
                                        TermBlock targetTermBlock = context.FilterTermTargetTermBlock ?? termBlockInWhere;

                                        if (CommonQueriesBuilder.TryAddMaskOperation(targetTermBlock, paramName, operation, defaultValueString, paramType, termCaseInsensitive, caseInsensitive))
                                        {
                                            context.FilterTermTargetTermBlock = null;
                                            prepareAsCondition = false;
                                            break;
                                        }
                                    }

                                    // The generic comparison is built only when a condition is
                                    // wanted or a redirect target is waiting for it.
                                    if (prepareAsCondition || context.FilterTermTargetTermBlock != null)
                                    {
                                        // Ordinal columns take booleans as numbers; bool.TryParse
                                        // ignores case, so "True" becomes "1" and "false" becomes
                                        // "0".
                                        if (ParameterTypeInfo.IsOrdinal(paramType) && bool.TryParse(defaultValueString, out bool boolValue))
                                        {
                                            defaultValueString = $"{(boolValue ? 1 : 0)}";
                                        }

                                        value = escapeQuery.Escape(defaultValueString, paramType);

                                        // On PostgreSQL a time operand becomes an expression that
                                        // adds the escaped time to the column truncated to the
                                        // day, so only the time of day of each row is compared.
                                        if (isPostgreSQL && paramType == ParameterTypeId.Time)
                                        {
                                            value = this.SysFunc.TrimDateTime(paramName, "day") + '+' + this.SysFunc.CastToTime(value.ToString());
                                        }

                                        #region prepare searched value for dates and times

                                        // The checks match by substring of the column expression;
                                        // an empty ModificationDate is compared with the minimum
                                        // date and an empty CreationDate with the maximum date.
                                        bool isMinMaxSystemField = paramName.Contains(Field(SystemFields.ModificationDate));
                                        bool isSpecialCaseFieldForMinMax = isMinMaxSystemField || paramName.Contains(Field(SystemFields.CreationDate));

                                        bool isNullOrNotNull = operation == OperationType.Is || operation == OperationType.IsNot;
                                        bool isMoreOperation = operation == OperationType.GreaterThan || operation == OperationType.GreaterThanOrEqual;
                                        bool isLessOperation = operation == OperationType.LessThan || operation == OperationType.LessThanOrEqual;

                                        // Is/IsNot against null on these fields becomes = or <>
                                        // with the sentinel date, except under a digital structure
                                        // filter, where the condition is dropped.
                                        if (isSpecialCaseFieldForMinMax && isNullOrNotNull)
                                        {
                                            var escaped = value as EscapedValue;

                                            if (escaped != null && escaped.IsNull)
                                            {
                                                if (args.IsDigitalStructureFilter)
                                                {
                                                    // If there is a digital structure filter, then the condition should not be added
                                                    prepareAsCondition = false;
                                                    break;
                                                }

                                                operationString = operation != OperationType.Is
                                                    ? OperationType.NotEqual.GetOperation()
                                                    : Database.GetOperation(OperationType.Equal, paramType);

                                                value = isMinMaxSystemField
                                                    ? minDateTime
                                                    : maxDateTime;
                                            }
                                        }

                                        // For range comparisons outside a digital structure
                                        // filter, the column is wrapped in a case expression that
                                        // yields the null literal when it holds the sentinel date
                                        // and the column otherwise, so sentinel rows do not match.
                                        if (isSpecialCaseFieldForMinMax && (isMoreOperation || isLessOperation) && !args.IsDigitalStructureFilter)
                                        {
                                            paramName = CaseFieldBuilder.BuildTemplateForField(args.MainQuery, paramName, string.Empty)
                                                .When(isMinMaxSystemField ? minDateTime : maxDateTime, false)
                                                .Then(nullValue, false)
                                                .ElseField(Field(paramName))
                                                .ToString();
                                        }
                                        #endregion

                                        var escapedValue = value as EscapedValue;
                                        var searchResultGroupType = paramGroup.GroupType;

                                        // For table groups, TryAddDefaultValueTerm may add a
                                        // default-value term to termBlockInWhere; the block it
                                        // returns becomes the redirect target, so the main
                                        // condition is added inside it. The input value is the
                                        // source value from before escaping when one exists.
                                        if (searchResultGroupType == ParameterGroupType.Table || searchResultGroupType == ParameterGroupType.TableOneToMany)
                                        {
                                            var target = termBlockInWhere;
                                            object wrappedValue = value;
                                            var inputValueDefaultString = escapedValue == null ? value : escapedValue.SourceValue;
                                            string inputValue = inputValueDefaultString?.ToString();

                                            if (CommonQueriesBuilder.TryAddDefaultValueTerm(target, wrappedValue, inputValue, escapeQuery, paramType, paramInfo, paramName, operationString, out TermBlock defaultValueTermBLock, context.IsFilterNegativeOperation))
                                            {
                                                context.FilterTermTargetTermBlock = defaultValueTermBLock;
                                            }
                                        }

                                        // A block is created only when none exists, so a
                                        // structure-type TypeID condition stays in front of this
                                        // comparison.
                                        if (defaultTermBlock == null)
                                        {
                                            defaultTermBlock = new TermBlock(escapeQuery, LogicalOperatorType.And, string.Empty, string.Empty);
                                        }

                                        // A case-insensitive non-null string on a normalized
                                        // parameter is compared with the normalized-value
                                        // expression and break ends the branch; every other string
                                        // goes through AddStringComparison with the case flag.
                                        if (ParameterTypeInfo.IsString(paramType))
                                        {
                                            CommonQueriesBuilder.ThrowIfCaseInsensitiveForStringIsNull(paramType, termCaseInsensitive);

                                            string stringOperand = value?.ToString();

                                            if (caseInsensitive && isNormalizedParam)
                                            {
                                                if (escapedValue?.IsNull != true)
                                                {
                                                    defaultTermBlock.AddTerm(paramName, operationString, NormalizedParametersGateway.BuildNormalizedValueExpression(Database, stringOperand));
                                                    break;
                                                }
                                            }

                                            defaultTermBlock.AddStringComparison(paramName, operationString, stringOperand, caseInsensitive);
                                        }
                                        else
                                        {
                                            defaultTermBlock.AddTerm(paramName, operationString, value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            // A new AND block is always added under termBlockInWhere, and the appendix terms end
            // up there even when no condition is added.
            TermBlock resultTermBlock = termBlockInWhere.AddBlock(LogicalOperatorType.And);

            // A pending redirect forces the condition to be added into that block and is cleared,
            // so it does not carry over to the next term.
            var targetSearchFilterTermBlock = context.FilterTermTargetTermBlock;
            if (targetSearchFilterTermBlock != null)
            {
                prepareAsCondition = true;
                context.FilterTermTargetTermBlock = null;
            }
            else
            {
                targetSearchFilterTermBlock = resultTermBlock;
            }

            if (prepareAsCondition)
            {
                // Every branch that leaves prepareAsCondition set must have built a block;
                // otherwise this throws.
                if (defaultTermBlock == null)
                {
                    throw new InvalidOperationException("defaultTermBlock");
                }
                // The context's Not flag negates the whole block, and a clone is added, so the
                // block in the query is a separate instance from the local one.
                defaultTermBlock.Not = context.Not;
                targetSearchFilterTermBlock.Add((TermBlock)defaultTermBlock.Clone());
            }
            else
            {
                // When no condition is added, the avoid flag is reset so that it does not affect
                // the next term.
                context.AvoidAddingFilterTermToSearchQuery = false;
            }

            resultTermBlock.Add(parameterizationCondition);
        }
        #endregion // Private semi-auto methods
    }
}
