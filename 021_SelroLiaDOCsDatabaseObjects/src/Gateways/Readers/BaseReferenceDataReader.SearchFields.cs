/*
 * Builds the SQL filter terms that reference-data readers use when a search field is turned into
 * query conditions. AddSearchFieldParameter resets the shared SearchFieldParameterContext for one
 * field and resolves its parameter info. It then stops with a skip marker, emits the term as a
 * CTE, or builds the joins along the field's path. Other methods write into that context's
 * AppendixTerms and FilterTermTargetTermBlock: list-value matching, comparing one parameter
 * against another, user-name and in-memory table subqueries. An OR block recorded as
 * FilterTermTargetTermBlock by one step is reused by later steps instead of creating a second one.
 * TopOptimizeQuery separately limits a query to one row when the filter pins a single object on
 * the query's own alias.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Search;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.Database.Terms;
    using SelroLia.DOCs.DatabaseObjects.Cache;
    using Math = System.Math;

    public abstract partial class BaseReferenceDataReader : PageReader<DynamicDataSet>
    {
        #region Fill Value List

        /// <summary>
        /// Tests the search value against each list entry's display Name, but collects the entry's
        /// stored Value. The collected values become Equal terms joined by OR in a new appendix
        /// block. Example: entries Red→"1" and Green→"2" with Contains "re" match both names
        /// (current culture, ignoring case), giving field = 1 OR field = 2. An operation not
        /// handled by the switch collects nothing, so it ends in the always-false branch.
        /// AppendixTerms must already exist on the context, as AddSearchFieldParameter creates it.
        /// </summary>
        private void FillValuesList(QueryBuilder query, ParameterTypeId parameterType, ParameterInfo parameterInfo, string parameterName, ValueOperand value, OperationType operation, SearchFieldParameterContext context)
        {
            List<string> values = new List<string>();
            foreach (ParameterListValue listValue in parameterInfo.ListValues)
            {
                switch (operation)
                {
                    case OperationType.Contains:

                        if (listValue.Name.Contains(value.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            values.Add(listValue.Value);
                        }

                        break;

                    case OperationType.NotContain:

                        if (!listValue.Name.Contains(value.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            values.Add(listValue.Value);
                        }

                        break;

                    case OperationType.StartsWith:

                        if (listValue.Name.StartsWith(value.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            values.Add(listValue.Value);
                        }

                        break;

                    case OperationType.EndsWith:

                        if (listValue.Name.EndsWith(value.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            values.Add(listValue.Value);
                        }

                        break;

                    case OperationType.MatchMask:

                        // The mask text is converted into a regular-expression pattern and tested
                        // against the display name; the pattern is rebuilt for every entry.
                        if (System.Text.RegularExpressions.Regex.IsMatch(listValue.Name, value.ToString().PrepareMatchMaskPattern(true)))
                        {
                            values.Add(listValue.Value);
                        }

                        break;

                    case OperationType.NotMatchMask:

                        if (!System.Text.RegularExpressions.Regex.IsMatch(listValue.Name, value.ToString().PrepareMatchMaskPattern(true)))
                        {
                            values.Add(listValue.Value);
                        }

                        break;
                }
            }

            TermBlock effectiveParent;

            // The OR block is stored as the filter target so that later steps, such as
            // PrepareSearchByParameterAsValue, append to this same block rather than creating
            // their own.
            effectiveParent = context.AppendixTerms.AddBlock(LogicalOperatorType.Or);

            context.FilterTermTargetTermBlock = effectiveParent;

            // When no entry matched, the block gets an always-false term and the context is told
            // not to add the original filter term, so the condition cannot match any row.
            if (values.IsNullOrEmpty())
            {
                effectiveParent.Add(new AlwaysFalseTerm());

                context.AvoidAddingFilterTermToSearchQuery = true;
            }
            else
            {
                foreach (string listValue in values)
                {
                    // The switch looks at the list's own ParameterType, while escaping uses the
                    // parameterType argument.
                    switch (parameterInfo.ParameterType)
                    {
                        case ParameterTypeId.Date:
                        case ParameterTypeId.Time:
                        case ParameterTypeId.DateTime:

                            // Date-like list values are parsed from text, and entries that do not
                            // parse to a DateTime are dropped without a term. Parsed values are
                            // reformatted in SysFunc.DefaultDateTimeFormat before escaping, so
                            // every literal has one fixed form.
                            if (listValue.TryGetNativeSimpleValue() is DateTime dateTimeValue)
                            {
                                effectiveParent.AddTerm(parameterName, OperationType.Equal, query.Escape(dateTimeValue.ToString(SysFunc.DefaultDateTimeFormat), parameterType));
                            }

                            break;

                        default:

                            effectiveParent.AddTerm(parameterName, OperationType.Equal, query.Escape(listValue, parameterType));

                            break;
                    }
                }
            }
        }

        #endregion Fill Value List

        #region Add User Name Search Query

        /// <summary>
        /// Matches users by full name through a subquery. It selects Id from the Users parameter
        /// group where the full-name field compares with the value. It then adds "parameterName is
        /// one of that subquery" inside a new OR block under defaultTermBlock. It throws
        /// InvalidOperationException when the Users group has no full-name parameter.
        /// </summary>
        private void AddUserNameSearchQuery(
            TermBlock defaultTermBlock,
            SystemFields fieldType,
            string logicalOperator,
            string value,
            bool isOracleRegexpCase,
            string parameterName)
        {
            var orTermBlock = defaultTermBlock.AddBlock(LogicalOperatorType.Or);

            var groupsGateway = new ParameterGroupsGateway(Database, null);

            var parameterGroup = groupsGateway.GetParameterGroup(SystemParameterGroups.Users, true, true, true, true);

            var fullNameParameter = parameterGroup.Parameters.Find(UsersFields.FullName);

            if (fullNameParameter == null)
            {
                throw new InvalidOperationException("fullNameParameter is null");
            }

            var selectQuery = SelectQueryBuilder.Create(parameterGroup, Database).AddField(SystemFields.Id);

            // The value is escaped for the full-name parameter's type, and the result is cast to
            // string for use as the right operand.
            var escapedValue = (string)selectQuery.Escape(value, fullNameParameter.ParameterType);

            var searchText = Field(fullNameParameter.FieldName);

            // In the Oracle regexp case the condition is added through the function form on the
            // Where clause instead of a plain operator term.
            if (isOracleRegexpCase)
            {
                selectQuery.Where.AddOneOfFunction(logicalOperator, searchText, escapedValue);
            }
            else
            {
                selectQuery.WithTerm(searchText, logicalOperator, escapedValue);
            }

            orTermBlock.AddOneOfTerm(parameterName, selectQuery);
        }

        #endregion Add User Name Search Query

        /// <summary>
        /// Keeps rows whose queryField value appears in (Equal) or is absent from (NotEqual) a
        /// column of an in-memory table. This is done through an EXISTS subquery over a constant
        /// select built from that table. It throws for a null query or table, an operation other
        /// than Equal or NotEqual, or a column name that the table does not contain.
        /// </summary>
        public static void AddDataTableTerm(SelectQueryBuilder query, string queryField, DynamicDataTable dataTable, string dataTableColumn, OperationType operation)
        {
            query.ThrowIfQueryIsNull();

            if (dataTable == null)
            {
                throw new ArgumentNullException("ValuesTable");
            }

            if (operation != OperationType.Equal && operation != OperationType.NotEqual)
            {
                throw new InvalidOperationException(AdvancedEnumsExtensions.EnumToString(operation));
            }

            var column = dataTable.Find(dataTableColumn);

            if (column == null)
            {
                throw new InvalidOperationException(dataTableColumn);
            }

            // The caller's table is renamed to the fixed name that serves both as the subquery
            // alias and as the block name searched for below.
            dataTable.Name = "ColumnSearchField";

            var where = query.Where;

            // Later calls on the same query reuse the existing EXISTS term and add one more
            // correlation to its subquery. Its Not flag is set only when the term is first
            // created.
            var term = where.Find("ColumnSearchField") as OneOfTerm;

            if (term == null)
            {
                term = where.AddOneOfExistsTerm(ConstantSelectQueryBuilder.Create(query.Database, dataTable));

                term.BlockName = "ColumnSearchField";

                term.Not = operation == OperationType.NotEqual;
            }

            var selectQuery = (ConstantSelectQueryBuilder)term.Select;

            // SQL equality is never true for NULLs, so a nullable column adds the alternative
            // "both sides are NULL". Example: queryField NULL and the table cell NULL match
            // through the inner AND block, not through the equality.
            if (column.IsNullable)
            {
                var nullValueString = query.Database.ValuesManager.NullValueString;

                var orTerm = new TermBlock(selectQuery, LogicalOperatorType.Or, string.Empty, string.Empty);

                var termBlock = new TermBlock(selectQuery, string.Empty, string.Empty);

                termBlock.AddTerm(queryField, OperationType.Is, nullValueString);

                termBlock.AddTerm(query.Field("ColumnSearchField", dataTableColumn), OperationType.Is, nullValueString);

                orTerm.Add(termBlock);

                orTerm.AddTerm(queryField, OperationType.Equal, query.Field("ColumnSearchField", dataTableColumn));

                selectQuery.Where.Add(orTerm);
            }
            else
            {
                // Non-nullable columns need only the plain equality correlation.
                selectQuery.WithTerm(queryField, OperationType.Equal, query.Field("ColumnSearchField", dataTableColumn));
            }
        }

        #region Prepare Search By Parameter As Value

        /// <summary>
        /// The field expression cast to text, so that it compares with a string operand.
        /// </summary>
        private string CreateCastExpression(string fieldExpression) => SysFunc.CastToString(fieldExpression);

        /// <summary>
        /// Builds a term comparing two parameters, with the second search field acting as the
        /// value. For negative operations it first adds empty-value alternatives for nullable
        /// regular parameters. It then casts the operands so their types line up, wraps the right
        /// operand for LIKE-style operations and adds the final comparison. The aliases come from
        /// the two SearchFieldResults already produced for the fields.
        /// </summary>
        private void PrepareSearchByParameterAsValue(
            SearchFieldParameterContext context,
            TermBlock termBlock,
            SearchFieldResult leftFieldResult,
            SearchFieldResult rightFieldResult)
        {
            var query = context.Args.Query;
            var termOperation = context.Term.Operation;
            var leftSearchField = context.Field;
            var rightSearchField = context.SecondAsSearchField!;

            var leftAlias = leftFieldResult.ParameterName;
            var rightAlias = rightFieldResult.ParameterName;

            var leftParameterInfo = leftFieldResult.ParameterInfo;
            var rightParameterInfo = rightFieldResult.ParameterInfo;
            // Only ordinary (non-system), nullable parameters that do not target file content get
            // the IS NULL / empty-string alternatives.
            var isLeftParameterAttachedAsValue =
                leftFieldResult.SystemField == SystemFields.None
                && leftSearchField.SearchTarget is not SearchTargets.FileContent
                && leftParameterInfo.Nullable;
            var isRightParameterAttachedAsValue =
                rightFieldResult.SystemField == SystemFields.None
                && rightSearchField.SearchTarget is not SearchTargets.FileContent
                && rightParameterInfo.Nullable;

            var leftParameterType = leftFieldResult.ParameterType;
            var rightParameterType = rightFieldResult.ParameterType;
            var isLeftParameterString = leftParameterType.IsString();
            var isRightParameterString = rightParameterType.IsString();

            if (context.IsFilterNegativeOperation && (isLeftParameterAttachedAsValue || isRightParameterAttachedAsValue))
            {
                TermBlock orAppendixTermBlock;
                // An existing target block, for example one created by FillValuesList, must be an
                // OR block or this throws. Otherwise a new OR block is added to AppendixTerms and
                // recorded, so that both sides and later steps share it.
                if (context.FilterTermTargetTermBlock is { } targetTermBlock)
                {
                    if (targetTermBlock.LogicalOperator != LogicalOperatorType.Or)
                    {
                        throw new InvalidOperationException("searchTermTargetBlock");
                    }

                    orAppendixTermBlock = targetTermBlock;
                }
                else
                {
                    orAppendixTermBlock = new TermBlock(query, LogicalOperatorType.Or, string.Empty, string.Empty);
                    context.AppendixTerms.Add(orAppendixTermBlock);
                    context.FilterTermTargetTermBlock = orAppendixTermBlock;
                }

                TryAddEmptyValuesTerms(orAppendixTermBlock, leftAlias, isLeftParameterAttachedAsValue, isLeftParameterString);
                TryAddEmptyValuesTerms(orAppendixTermBlock, rightAlias, isRightParameterAttachedAsValue, isRightParameterString);
            }


            // MatchMask and NotMatchMask are not LIKE operations here, so they get no LIKE operand
            // preparation.
            var isLikeOperator = termOperation is OperationType.Contains or OperationType.NotContain or OperationType.StartsWith or OperationType.EndsWith;

            var isLeftParameterBool = leftParameterType == ParameterTypeId.Boolean;
            var isRightParameterBool = rightParameterType == ParameterTypeId.Boolean;

            // A text field compared with a creator or modifier user id is matched against that
            // user's default parameter. An EXISTS subquery selects 1 from Users where Id equals
            // the right alias. For any other non-text right side, the right operand is simply cast
            // to text.
            if (isLeftParameterString && !isRightParameterString)
            {
                if (rightSearchField.SystemField is SystemFields.CreationUserId or SystemFields.ModifierUserId)
                {
                    var group = GroupsGateway.GetParameterGroup(SystemParameterGroups.Users, true);
                    var rightParameter = new ParametersGateway(Database, Session).GetParameter(group.DefaultParameterId);
                    var userSubQueryAlias = AliasBuilder.BuildForSubQuery(Alias(group));

                    var filterSubQuery = SelectQueryBuilder.Create(group, userSubQueryAlias, Database)
                        .AddValueField(1)
                        .WithTerm(userSubQueryAlias, SystemFields.Id, OperationType.Equal, rightAlias);

                    termBlock.AddOneOfExistsTerm(filterSubQuery);

                    // The comparison is redirected into the subquery's Where block, the only place
                    // where the user subquery alias is visible.
                    termBlock = filterSubQuery.Where.AddBlock();

                    rightAlias = Field(userSubQueryAlias, rightParameter.FieldName);
                }
                else
                {
                    rightAlias = CreateCastExpression(rightAlias);
                }
            }
            else if (!isLeftParameterString && isRightParameterString)
            {
                leftAlias = CreateCastExpression(leftAlias);
            }
            else if (leftParameterType != rightParameterType || isLikeOperator)
            {
                // A Boolean on either side, outside LIKE operations, converts both operands
                // through SysFunc.CastToBoolCase instead of casting them to text.
                if ((isLeftParameterBool || isRightParameterBool) && !isLikeOperator)
                {
                    leftAlias = SysFunc.CastToBoolCase(leftAlias, query, leftParameterType);
                    rightAlias = SysFunc.CastToBoolCase(rightAlias, query, rightParameterType, true);
                }
                else
                {
                    if (!isLeftParameterString)
                    {
                        leftAlias = CreateCastExpression(leftAlias);
                    }

                    if (!isRightParameterString)
                    {
                        rightAlias = CreateCastExpression(rightAlias);
                    }
                }
            }

            if (isLikeOperator)
            {
                // The flag passed after true is false only for StartsWith, and the last flag is
                // false only for EndsWith, so each operation gets its own wrapping of the right
                // operand.
                rightAlias = SysFunc.PrepareOperandForLike(rightAlias, true, termOperation is not OperationType.StartsWith, termOperation is not OperationType.EndsWith);
            }

            termBlock.AddTerm(leftAlias, termOperation, rightAlias);
        }

        /// <summary>
        /// Does nothing for a non-nullable field. Otherwise it adds "field IS NULL" and, for text,
        /// "field = empty string", using the literals from the target block's own values manager;
        /// inside an OR block these act as extra alternatives.
        /// </summary>
        private void TryAddEmptyValuesTerms(
            TermBlock targetTermBlock,
            string fieldName,
            bool isNullable,
            bool isString)
        {
            if (!isNullable)
            {
                return;
            }

            var valueManager = targetTermBlock.DatabaseGateway.ValuesManager;

            targetTermBlock.AddTerm(fieldName, OperationType.Is, valueManager.NullValueString);

            if (isString)
            {
                targetTermBlock.AddTerm(fieldName, OperationType.Equal, valueManager.EmptyStringValue);
            }
        }

        #endregion Prepare Search By Parameter As Value

        /// <summary>
        /// Returns the given collection unchanged; derived readers can override it to replace the
        /// values of a simple indexed filter term.
        /// </summary>
        protected virtual ICollection OnSimpleIndexedTermInFilterExecute(ICollection values)
        {
            return values;
        }

        #region Optimize Query

        /// <summary>
        /// Sets TOP 1 when the filter selects a single object by Id or ClassId on the same alias as
        /// the query's table. A null filter, or a filter without such terms, leaves the query
        /// unchanged.
        /// </summary>
        internal void TopOptimizeQuery(SelectQueryBuilder query, LoadSettingsFilter? filter)
        {
            if (filter is null)
            {
                return;
            }

            var sameObjectFields = filter.Terms.FindAllSingleObjectSelection([SystemFields.Id, SystemFields.ClassId]);

            if (sameObjectFields.Count == 0)
            {
                return;
            }

            var currentAlias = query.TableAlias;

            // A term counts only when the alias rebuilt from its path equals the query's table
            // alias.
            var currentAliasField = sameObjectFields.FirstOrDefault(t => currentAlias == BuildFieldAlias(t));

            if (currentAliasField is not null)
            {
                query.SetTop(1);
            }
        }

        /// <summary>
        /// Rebuilds a system search field's alias by joining one group alias segment per step of
        /// PathToParameter. The step index is passed with each segment, and the sign of each path
        /// entry is dropped before the group lookup. It returns an empty string for a non-search
        /// term, a non-system field, or any group that cannot be resolved.
        /// </summary>
        private string BuildFieldAlias(TermGroupItem term)
        {
            if (term is not SearchTerm searchTerm
                || searchTerm.First is not SearchField searchField
                || !searchField.IsSystem)
            {
                return string.Empty;
            }

            var aliasBuilder = new StringBuilder();

            for (var i = 0; i < searchField.PathToParameter.Count; i++)
            {
                var parameterToGroup = searchField.PathToParameter[i];

                var group = GroupsGateway.GetParameterGroup(Math.Abs(parameterToGroup), true);

                if (group is null)
                {
                    return string.Empty;
                }

                aliasBuilder.Append(AliasBuilder.BuildForGroup(group, i));
            }

            return aliasBuilder.ToString();
        }

        #endregion Optimize Query

        #region Util

        /// <summary>
        /// True for exactly the four full-text search operations listed.
        /// </summary>
        private static bool IsFullTextSearchOperation(OperationType operation)
        {
            return operation is OperationType.FullTextSearchMatch
                or OperationType.FullTextSearchByWord
                or OperationType.FullTextSearchByPhrase
                or OperationType.FullTextSearchByExactPhrase;
        }

        #endregion Util

        /// <summary>
        /// Resolves one search field into a SearchFieldResult. It resets the per-field context
        /// state and loads the parameter info before the context is filled. It then returns early
        /// on a skip or on a successful CTE build, and otherwise builds the path joins. The result
        /// object is the same instance stored on the context, so later steps see the updates made
        /// to it.
        /// </summary>
        private SearchFieldResult AddSearchFieldParameter(SearchFieldParameterContext context, bool useSecondField = false)
        {
            var args = context.Args;

            var searchField = context.Field;

            var query = args.Query;

            // Source search fields start from the source prefix alias; other fields start from the
            // caller's start alias, or an empty string when it is null.
            string startAlias = searchField is SourceSearchField
                ? _srcPrefix
                : args.StartAlias ?? string.Empty;

            context.PrevAlias = startAlias;
            context.OutAlias = startAlias;

            context.LastGroup = null;

            context.UseFirstGroup = false;

            // Each call starts a fresh AND block of appendix terms, so terms from a previous field
            // are not carried over.
            context.AppendixTerms = new TermBlock(query, LogicalOperatorType.And, "AppendixTerms", string.Empty);

            context.LastLinkAlias = null;

            context.RecursiveGroupId = 0;
            context.RecursiveGroup = null;

            context.IsOptimizedByLink = false;

            // NVarChar is only the default type; PrepareParameterInfo overwrites it for system
            // fields.
            var searchFieldResult = new SearchFieldResult
            {
                Alias = startAlias,
                ParameterType = ParameterTypeId.NVarChar,
            };

            context.SearchFieldResult = searchFieldResult;

            PrepareParameterInfo(context);

            PathInfo? pathInfo = null;
            RecursiveSearchField? recursiveSearchField;

            // With recursion avoidance on, the recursive field's checksum is frozen and used as
            // the key to look up path info recorded earlier. When none is found, one is recorded
            // after the joins are built.
            if (args.AvoidFilterRecursion && searchField is RecursiveSearchField)
            {
                recursiveSearchField = (RecursiveSearchField)searchField;
                recursiveSearchField.FixedCheckSum = recursiveSearchField.CheckSum;

                pathInfo = args.FindPathInfo(recursiveSearchField.FixedCheckSum);
            }
            else
            {
                recursiveSearchField = null;
            }

            TryPreprocessExtendedParameter(context);

            ReferenceFillContext.FillContext(context, searchFieldResult);

            if (NeedSkipAddingFilterTerm(context))
            {
                context.SkipTerm = true;

                // The parent group block is looked up by a name built from the terms level and
                // term index and is expected to exist. Negative operations add nothing here.
                if (!context.IsFilterNegativeOperation)
                {
                    // Добавляем заведомо ложное условие, чтобы общее условие не было истиной
                    var groupTermBlockName = GetGroupTermBlockName(query, args.TermsLevel, args.TermIndex);
                    var parentBlock = args.ParentBlock.Find(groupTermBlockName) as TermBlock;
                    parentBlock!.Add(new Term("0", OperationType.Equal, 1));
                }

                // Останавливаем дальнейшую сборку условия фильтрации
                return searchFieldResult;
            }

            // If the term was built as a CTE, no joins are needed and the method returns early.
            // This is not tried when the back-link-exists context is active, nor for the term
            // inside the CTE being built for it.
            if (!args.IsInContext(QueryContextKeys.FilterByBackLinkExists)
                && !args.IsInContext(QueryContextKeys.BuildCteTerm)
                && TryBuildTermGroupItemAsCte(context))
            {
                return searchFieldResult;
            }

            // Joins are built only on this path; a skipped term or a CTE-built term returns before
            // it, and then no path info is recorded.
            BuildJoinsOfPathToParameter(context, useSecondField);

            if (pathInfo == null && recursiveSearchField != null)
            {
                args.AddPathInfo(new PathInfo(
                    recursiveSearchField.FixedCheckSum,
                    searchFieldResult.Alias,
                    searchFieldResult));
            }

            return searchFieldResult;
        }

        /// <summary>
        /// Returns false by default, so no term is skipped unless a derived reader overrides it.
        /// </summary>
        internal virtual bool NeedSkipAddingFilterTerm(
            SearchFieldParameterContext context
            )
        {
            return false;
        }

        /// <summary>
        /// Fills the parameter info or system-field type for the search field. A positive id
        /// targeting file content is mapped from its characteristic data type code (1 to 5) to one
        /// of five fixed parameter ids, and any other code gives Guid.Empty. Extended or aliased
        /// ids load through the extended gateway and are flagged, and other positive ids load
        /// through the regular gateway. Zero or negative ids are treated as system fields and set
        /// no ParameterInfo.
        /// </summary>
        private void PrepareParameterInfo(SearchFieldParameterContext context)
        {
            var fieldResult = context.SearchFieldResult;
            var searchField = context.Field;
            var targetId = searchField.SearchTarget;
            var parameterId = searchField.ParameterId;

            if (parameterId > 0)
            {
                if (targetId == SearchTargets.FileContent)
                {
                    var characteristicType = CharacteristicsDataTypeCache.GetCharacteristicDataType(Database, parameterId);

                    var parameterInfoId = characteristicType switch
                    {
                        1 => new Guid("956a250d-5869-4ddc-a035-30d3817cb34a"),
                        2 => new Guid("fbb71747-9e42-4f4a-8798-a4d141e460da"),
                        3 => new Guid("049b9a47-d34f-4901-8df0-f9864af0e094"),
                        4 => new Guid("264690bc-df73-447b-b347-5f5ac1fd9b50"),
                        5 => new Guid("f17719d3-6f0c-4422-8b4f-ad5b8f01afc3"),
                        _ => Guid.Empty,
                    };

                    fieldResult.ParameterInfo = new ParametersGateway(Database, Session).GetParameter(parameterInfoId);

                    return;
                }

                if (ParameterInfoCache.IsExtendedOrAliasedParameter(parameterId))
                {
                    fieldResult.ParameterInfo = new ExtendedParametersGateway(Database, Session).GetParameter(parameterId);
                    fieldResult.IsExtendedParameter = true;
                }
                else
                {
                    fieldResult.ParameterInfo = new ParametersGateway(Database, Session).GetParameter(parameterId);
                }

                return;
            }

            var systemField = searchField.SystemField;

            fieldResult.SystemField = systemField;

            // Example: id 0 with a file-content target gives NVarChar; a negative id with the same
            // target takes its type from the system field.
            fieldResult.ParameterType = parameterId == 0
                && targetId is SearchTargets.FileContent
                    ? ParameterTypeId.NVarChar
                    : systemField.GetParameterType();
        }
    }
}
